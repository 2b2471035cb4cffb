/*
 * Moves an object along a path, either by driving its rigidbody in fixed steps or by placing the
 * transform directly each frame. Start finds the object's position along the path and snaps it
 * onto the path. FixedUpdate advances that position by the path speed and the obstacle time scale,
 * then moves the rigidbody and, for a non-kinematic body, sets velocities that match the step.
 * LateUpdate places kinematic or body-less objects ahead by the time elapsed since the last fixed
 * step, so their motion looks smooth between physics steps.
 */
using UnityEngine;

public class PathFollower : MonoBehaviour {
	public LozengePath m_path;
	public bool		   m_useRotation = false;			// Includes PathFollower's starting rotation
	
	private float pos;
	private Vector3 oldPos;
	private Quaternion oldRot;
	private Quaternion initialRotation;
	
	void Start ()
	{
		initialRotation = transform.rotation;
		
		if(m_path)
		{
			// The path converts the object's local position into its own position value, which
			// every later call uses.
			pos = m_path.GetPosition(transform.localPosition);
			
			// Assumes the transform of the path doesn't move or rotate at runtime.
			oldPos = m_path.transform.localToWorldMatrix.MultiplyPoint(m_path.CalcPosition(pos));

			// When the path is the parent, the local position can be set directly; otherwise the
			// path-space point is turned into world space.
			if(m_path.transform == transform.parent)
				transform.localPosition = m_path.CalcPosition(pos);
			else
				transform.position = oldPos;
			
			// Rotation is slightly trickier, due to the non-transitive nature of concatenating a sequence
			// of rotations.
			if(m_useRotation)
			{
				Quaternion tempRot = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
				tempRot *= initialRotation;
				tempRot *= m_path.CalcRotation(pos);
				transform.rotation = tempRot;
				oldRot = tempRot;
			}
		}
	}
	
	void FixedUpdate ()
	{
		if(m_path && m_path.length > 0)
		{
			pos += Time.deltaTime * m_path.m_speed * ObstacleTimeManager.TimeScale;
			// Wraps the position so the object loops: with length 10 and pos 10.3, it becomes 0.3.
			while (pos > m_path.length)
				pos -= m_path.length;
			
			if(rigidbody)
			{
				// Smooth block rotation using two rotations
				Quaternion tempRot = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
				tempRot = m_path.transform.rotation;
				tempRot *= m_path.CalcRotation(pos);
				tempRot *= initialRotation;
				
				Vector3 newPos = m_path.transform.localToWorldMatrix.MultiplyPoint(m_path.CalcPosition(pos));
				
				if (!rigidbody.isKinematic)
				{
					// Update velocity
					rigidbody.velocity = (newPos - oldPos)/Time.deltaTime;
					if(m_useRotation)
					{
						// Delta rotation is currentRot * Conjugate(oldRot)
						Quaternion dRot = tempRot * Utils.Conjugate(oldRot);
						float deltaAngle;
						Vector3 axis;
						// q and -q stand for the same rotation; flipping to a non-negative w makes
						// ToAngleAxis give the shorter turn.
						if(dRot.w < 0.0f)
							dRot = new Quaternion(-dRot.x, -dRot.y, -dRot.z, -dRot.w);
						
						dRot.ToAngleAxis(out deltaAngle, out axis);
						
						// An angle above 180 degrees is turned into the equivalent negative turn,
						// so 350 becomes -10.
						if(deltaAngle > 180.0f)
							deltaAngle -= 360.0f;
						
						rigidbody.angularVelocity = axis * (deltaAngle/Time.deltaTime) * Mathf.Deg2Rad;
					}	
				}
				
				rigidbody.MovePosition(newPos);
				if(m_useRotation)
					rigidbody.MoveRotation(tempRot);
				
				oldPos = newPos;
				oldRot = tempRot;
			}
		}
	}
	
	void LateUpdate ()
	{
		if(m_path && m_path.length > 0)
		{
			if(rigidbody)
			{	// Don't interpolate if it's kinematic
				// Rigidbody interpolation is used only for dynamic bodies; kinematic ones are
				// positioned by hand below.
				rigidbody.interpolation = rigidbody.isKinematic ? RigidbodyInterpolation.None : RigidbodyInterpolation.Interpolate;
			}
			
			if((rigidbody && rigidbody.isKinematic) || !rigidbody)
			{	// Interpolate manually
				// Time.time minus Time.fixedTime is how long it has been since the last fixed
				// step, so the object is drawn that far ahead along the path.
				Vector3 newPos = m_path.CalcPosition(pos + (Time.time - Time.fixedTime)*m_path.m_speed);
				if(m_path.transform == transform.parent)
					transform.localPosition = newPos;
				else
					transform.position = m_path.transform.localToWorldMatrix.MultiplyPoint(newPos);

				if(m_useRotation)
				{
					Quaternion tempRot = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
					tempRot = m_path.transform.rotation;
					tempRot *= m_path.CalcRotation(pos + (Time.time - Time.fixedTime)*m_path.m_speed);
					tempRot *= initialRotation;
					if(rigidbody)
						rigidbody.MoveRotation(tempRot);
					else
						transform.rotation = tempRot;
				}
			}
		}
	}
}
