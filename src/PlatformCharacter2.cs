/*
 * Moves a simpler character by setting its transform each physics step, from input fed in through
 * NotifyInput. FixedUpdate ramps analog input and adds gravity and a Z spring, and when onGround
 * it walks along the surface and jumps. It then integrates position and raycasts against the
 * Platform layer to decide whether it stands on ground. On ground it snaps to the surface and
 * stores the normal, point and body for the next step.
 */
using UnityEngine;

public class PlatformCharacter2 : MonoBehaviour
{
	private Vector3 input;
	private Vector3 oldInput;
	private Vector3 vel;
	private Vector3 analogInput;
	
	private int platformLayerMask;
	
	public bool onGround;
	private Vector3 groundPos;
	private Vector3 groundNormal = Vector3.up;
	private Rigidbody groundBody;
	
	public float targetZ;
	
	private float m_maximumWalkSlope = 46f; // in degrees
	private float m_walkSpeed = 4f;
	private float m_walkTimeToMax = 2f;

	// Use this for initialization
	void Start ()
	{
		targetZ = transform.position.z;
		platformLayerMask = 1 << LayerMask.NameToLayer("Platform");
	}

	public void NotifyInput(string i)
	{
		// A press sets its axis; a release clears the axis only if that direction is still held,
		// so releasing Left after pressing Right keeps moving right.
		if(i == "Left") input.x = -1;
		if(i == "LeftReleased") if(input.x < 0) input.x = 0;
		if(i == "Right") input.x = 1;
		if(i == "RightReleased") if(input.x > 0) input.x = 0;
		if(i == "Up") input.y = 1;
		if(i == "UpReleased") if(input.y > 0) input.y = 0;
		if(i == "Down") input.y = -1;
		if(i == "DownReleased") if(input.y < 0) input.y = 0;
	}
	
	Vector3 groundMovement
	{
		get
		{
			if(groundBody)
			{
				return groundBody.GetPointVelocity(groundPos);
			}
			return Vector3.zero;
		}
	}
	
	void FixedUpdate()
	{
		Vector3 p = transform.position;
		
		// handle analogInput to input
		if(input.x == 0) analogInput.x = 0;
		else if(analogInput.x * input.x < 0.3f) analogInput.x = input.x * 0.3f;
		else analogInput.x = Mathf.Clamp(analogInput.x + (input.x * Time.deltaTime / m_walkTimeToMax), -1, 1);
		// Walking starts at 0.3 of full speed, or snaps to 0.3 on reversal, then grows by dt / 2
		// up to 1, reaching full after 1.4 s.
		analogInput.y = input.y;
		
		// apply gravity
		vel += GravityHack.Instance.PlayerGravity * Time.deltaTime;
		
		// calculate lateral movement
		vel.z += (targetZ - p.z) * 10 * Time.deltaTime;
		
		// apply drag forces
		vel.z -= vel.z * 1.5f * Time.deltaTime;
		
		if(onGround)
		{
			// Slope angle from the normal; walkDir (cos a, -sin a) is perpendicular to the normal
			// (sin a, cos a), so walking follows the surface.
			float a = Mathf.Asin( groundNormal.x );
			
			//apply normal force
			vel -= groundNormal * Vector3.Dot( groundNormal, vel);
			
			vel += groundNormal * Vector3.Dot( groundNormal, groundMovement);
			
			Vector3 walkDir = new Vector3(Mathf.Cos(a), -Mathf.Sin(a), 0);
			
			float targetSpeed = m_walkSpeed * analogInput.x + Vector3.Dot( groundMovement, walkDir);
			
			float currSpeed = Vector3.Dot( vel, walkDir );
			
			// Speed moves toward the target by at most 10·dt per step.
			float maxWalkForce = 10;
			
			if(targetSpeed > currSpeed)
			{
				vel += walkDir * Mathf.Min(targetSpeed - currSpeed, maxWalkForce * Time.deltaTime);
			}
			else
			{
				vel += walkDir * Mathf.Max(targetSpeed - currSpeed, -maxWalkForce * Time.deltaTime);
			}
			
			// Jumps only on the step where Up becomes pressed.
			if(input.y > 0 && input.y > oldInput.y)
			{
				vel.y = 4.6f;
			}
		}
		
		p += vel * Time.deltaTime;
		
		float platformExtent = 0.8f;
		float platformPad = 0.2f;
		
		// Cast from 0.8 above the feet for 1.0, so ground up to 0.2 below the feet is found.
		Ray r = new Ray(p + Vector3.up*platformExtent, Vector3.down);
		
		onGround = false;

		RaycastHit hit;
		if(Physics.Raycast(r, out hit, platformExtent + platformPad, platformLayerMask) && Vector3.Dot(vel, hit.normal) <= 0.01f)
		{
			float groundGradient = Mathf.Asin(hit.normal.x);
			// Ground within 0.03 below the feet always counts. Lower ground counts only when it is
			// below the last ground point and no steeper than 46 degrees, which keeps the
			// character on downhill slopes.
			if(hit.distance <= platformExtent + 0.03f || (groundPos.y > hit.point.y && Mathf.Abs(groundGradient) <= m_maximumWalkSlope * Mathf.Deg2Rad))
			{
				onGround = true;
				groundNormal = hit.normal;
				groundPos = hit.point;
				groundBody = hit.rigidbody;
				
				// correct the character position to sit on the platform
				p.y = hit.point.y;
				
				// apply normal force on the velocity
				vel -= groundNormal * Vector3.Dot( groundNormal, vel);
				vel += groundNormal * Vector3.Dot( groundNormal, groundMovement);
			}
		}
		transform.position = p;
		
		oldInput = input;
	}
}
