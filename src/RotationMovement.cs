/*
 * Spins a rigidbody about a fixed axis at a constant rate, scaled by the obstacle time scale.
 * Start frees the body only for rotation about the non-zero axis components. Each fixed step moves
 * the rotation and, for a dynamic body, sets a matching angular velocity so contacts are pushed.
 */
using UnityEngine;

public class RotationMovement : MonoBehaviour {
	public float rotationSpeed = 90.0f;
	public Vector3 axis = Vector3.up;
	public float startAngle;
	
	private float pos;
	private Quaternion initialRotation;
	
	private float updateTime;
	
	void Start () {
		initialRotation = transform.rotation;
		
		pos = startAngle;
		
		rigidbody.isKinematic = false;
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		rigidbody.centerOfMass = Vector3.zero;
		
		// Starts with everything frozen and XOR-clears a rotation freeze for each non-zero axis
		// component, so axis (0,1,0) leaves only Y rotation free.
		RigidbodyConstraints constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotation;
		if(axis.x != 0.0f)
			constraints ^= RigidbodyConstraints.FreezeRotationX;
		if(axis.y != 0.0f)
			constraints ^= RigidbodyConstraints.FreezeRotationY;
		if(axis.z != 0.0f)
			constraints ^= RigidbodyConstraints.FreezeRotationZ;
		
		rigidbody.constraints = constraints;
		rigidbody.useGravity = false;
	}
	
	Quaternion GetRotation(float t)
	{
		return Quaternion.AngleAxis(t, axis) * initialRotation;
	}
	
	void FixedUpdate()
	{
     	// Autoadvance phase
	    pos += rotationSpeed * Time.deltaTime * ObstacleTimeManager.TimeScale;
		
		// Keeps the angle in (-180, 180]: 185 becomes -175.
		if(pos > 180.0f)
			pos -= 360.0f;
		else if(pos <= -180.0f)
			pos += 360.0f;
		
		rigidbody.MoveRotation(GetRotation(pos));

        // The spin rate is converted from degrees to radians per second, as angular velocity
        // expects.
        if(!rigidbody.isKinematic)
            rigidbody.angularVelocity = axis * rotationSpeed * Mathf.Deg2Rad * ObstacleTimeManager.TimeScale;
    }
}
