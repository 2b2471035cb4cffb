/*
 * Swings a rigidbody back and forth like a pendulum, with the angle following angleLimit times the
 * sine of a phase. Start frees the body only for rotation about the non-zero axis components. Each
 * fixed step advances the phase by swingSpeed and the obstacle time scale, moves the rotation, and
 * sets a matching angular velocity. A swing sound plays whenever the phase passes 0 or pi, which
 * is when the swing passes through its centre. Nothing moves during replay playback.
 */
using UnityEngine;

public class SinSwingingMovement : MonoBehaviour {
    public float angleLimit = 30.0f;
    public Vector3 axis = Vector3.forward;
	public bool flip;
	public float startAngle;
    public float swingSpeed = 1.0f;
	public AudioClip swingSound;

    private float pos;
	private Quaternion initialRotation;

	private float updateTime;
	
	void Start () {
		initialRotation = transform.rotation;

        // The start angle is given in degrees but the phase is in radians.
        pos = startAngle*Mathf.Deg2Rad;

		rigidbody.isKinematic = false;
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		rigidbody.centerOfMass = Vector3.zero;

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
        // With angleLimit 30 and phase pi/2, the angle is 30 degrees, or -30 when flipped.
        float a = Mathf.Sin(t) * (flip ? -1 : 1) * angleLimit;

        return Quaternion.AngleAxis(a, axis) * initialRotation;
    }

    void FixedUpdate()
    {
        if (Replay.Playing)
            return;
        
     	// Autoadvance phase
		float oldPos = pos;
	    pos += swingSpeed * Time.deltaTime * ObstacleTimeManager.TimeScale;
		// Wrapping at pi stands for one centre crossing, and the check below catches the other at
		// phase 0.
		if(pos > Mathf.PI)
		{
			pos -= Mathf.PI*2.0f;

			if (audio)
			{
				audio.PlayOneShot(swingSound);
			}
		}

		if (oldPos < 0.0f && pos >= 0.0f && audio)
		{
			audio.PlayOneShot(swingSound);
		}
        
        rigidbody.MoveRotation(GetRotation(pos));

        if(!rigidbody.isKinematic)
            rigidbody.angularVelocity = axis * Mathf.Cos(pos) * (flip ? -1.0f : 1.0f) * angleLimit * Mathf.Deg2Rad * swingSpeed * ObstacleTimeManager.TimeScale;
    }
}
