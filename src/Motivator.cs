using UnityEngine;

/// <summary>
/// Arm that is released to swing under gravity after a player-triggered delay. It is lerped back to
/// its initial rotation once it settles or stays stuck.
/// </summary>
public class Motivator : MonoBehaviour
{
	// How close we need to be to our desired goal (plus desired sign) to retract
	private const float THRESHOLD = 0.1f;
	
	// How long to wait before considering us 'stuck' while retracting
	private const float STUCKTIMEOUT = 0.25f;
	
	public Transform motivator;
	
	public float timer;
	
	// True if we are swinging
	private bool m_activated;
	
	// If we are transitioning from motivated to initial
	private bool m_interpolating;
	
	// The initial rotation of our motivator arm (usually facing up)
	private Quaternion m_initialRotation;
	
	// Source Quaternion that we lerp from when transitioning from motivated to initial
	private Quaternion m_lerpStart;
	
	// Lerp factor to use when moving from start to initial
	private float m_lerpTime;
	
	// How long, in seconds, it should take to retract the motivator arm.
	private float m_retractDuration;
	
	/// <summary>
	///  This amount of time must pass before the arm will swing
	/// </summary>
	private float m_activateDelay;
	
	private float m_stuckTimer;
	
	// Audio to play when we motivate
	public AudioClip sfx;
	
	// Flag for when we are activated by the trigger
	private bool playSfx;
		
	/// <summary>
	/// Gravity starts off so the arm holds its initial rotation until Motivate enables it.
	/// </summary>
	private void Awake()
	{
		m_lerpTime = 0.0f;
		m_activated = false;
		m_interpolating = false;
		
		// Turn off gravity so it doesn't affect the arm
		motivator.rigidbody.useGravity = false;
		
		// Remember the arm's starting rotation
		m_initialRotation = motivator.localRotation;
	}
	
	private void Update()
	{
		if(Replay.Playing)
			return;

		// Wait for the motivate delay
		if (m_activateDelay > 0.0f)
		{
			m_activateDelay -= Time.deltaTime * ObstacleTimeManager.TimeScale;
			// The delay counts down in obstacle time.
			if (m_activateDelay <= 0.0f)
			{
				// Activate the motivator arm
				Motivate();
				
				// Play the motivator's sound every time it is activated
				if(audio != null) 
					audio.PlayOneShot(sfx);
			}
		}
		
		// If we are swinging, check to see if we reached full retraction
		if (m_activated)
		{
			// True when the z angular velocity is negative.
			bool PositiveRotationSign = motivator.rigidbody.angularVelocity.z < 0;
			// Squared magnitude below 0.1 means below about 0.316 radians per second.
			bool Stopped = motivator.rigidbody.angularVelocity.sqrMagnitude < THRESHOLD;
			// Local z between 270 and 360 is the -90 to 0 degree quarter.
			bool CorrectRotation = motivator.localRotation.eulerAngles.z > 270.0f && 
					motivator.localRotation.eulerAngles.z < 360.0f;
			
			// If we are still rotating towards our rest point, and we are within a tolerance of 0
			// retract the arm because we reached the rest point
			if (PositiveRotationSign && Stopped && CorrectRotation)
			{
				Retract();
			}
			
			// If we are stuck in a local minima, eventually timeout.
			if (Stopped)
			{
				// Uses Time.deltaTime without the obstacle time scale, so the 0.25 s timeout
				// ignores ObstacleTimeManager.TimeScale.
				m_stuckTimer += Time.deltaTime;
				if (m_stuckTimer >= STUCKTIMEOUT)
				{
					Retract();
				}
			}
			else
			{
				m_stuckTimer = 0.0f;
			}
		}
		// If we are currently retracting...
		else if (m_interpolating)
		{
			//...use a lerp to move the motivator arm to its rest state from its current state.
			m_lerpTime = Mathf.Clamp01(m_lerpTime + Time.deltaTime * ObstacleTimeManager.TimeScale / m_retractDuration);
			// If m_retractDuration is 0 and the step is positive, the division gives infinity and
			// Clamp01 makes it 1, so the arm snaps to rest.
			motivator.localRotation = Quaternion.Lerp(m_lerpStart, m_initialRotation, m_lerpTime);
			
			if (m_lerpTime >= 1.0f)
			{
				motivator.localRotation = m_initialRotation;
				m_interpolating = false;
			}
		}
	}
	
	public void OnTriggerEnter(Collider other)
	{
		// Ignored while a delay is counting, so repeated entries do not restart it. A timer of 0
		// or less never starts the swing, because Update only counts positive delays.
		if (other.tag == "Player" && !Replay.Playing && m_activateDelay <= 0.0f)
		{
			// Set the activation delay to the timer set just before the arm arm swings in order to allow 
			// the motivator mesh and collider to update.
			m_activateDelay = timer;
		}
	}
	
	private void Motivate()
	{
		m_activated = true;
		m_interpolating = false;
		
		// Put the rigidbody in 'active' mode, so gravity governs its movement
		motivator.rigidbody.useGravity = true;
		
		// Clear the stuck timer
		m_stuckTimer = 0.0f;
	}
	
	/// <summary>
	///  Signals the motivator arm to retract to its initial state. The state is not
	///  changed, rather the initial Quaternion is used to lerp to and the retract flag
	///  is set.
	/// </summary>
	private void Retract()
	{
		// Set the flags for our state
		m_interpolating = true;
		m_activated = false;
		
		// Put the rigidbody in 'static' mode, so we rely on the lerps for our control
		motivator.rigidbody.useGravity = false;
		
		// Reset our timing to 0
		m_lerpStart = motivator.localRotation;
		// Duration is the z angle from rest divided by 20, e.g. 90 degrees takes 4.5 s of obstacle
		// time.
		m_lerpTime = 0.0f;
		
		// Clear the stuck timer
		m_stuckTimer = 0.0f;
		
		// Remove any veloocity to 0
		motivator.rigidbody.angularVelocity = Vector3.zero;
		
		// Compute the total time to reach the identity using a fixed magnitude
		// The PARAM is the speed at which the motivating arm retracts.
		m_retractDuration = Mathf.Abs(Mathf.DeltaAngle(motivator.localRotation.eulerAngles.z, m_initialRotation.eulerAngles.z)) / 20.0f;
	}
}
