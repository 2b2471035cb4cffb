using UnityEngine;

/// <summary>
/// Rigidbody that moves up and down around its start height. It pauses, moves for a random time and
/// reverses past ±RangeY.Max, then repeats.
/// </summary>
public class Gutbusters : MonoBehaviour
{
	/// <summary>
	/// The cycle is Arrived, then Pausing, then Moving, then Arrived again.
	/// </summary>
	private enum GutState
	{
		StateMoving,
		StateArrived,
		StatePausing,
	};
	
	private float StartingY;
	private float YDelta;
	private float YSpeed;
	private float Timer;
	
	public Range PauseTimerVals;
	public Range TimerVals;
	public Range RangeY;
	public Range SpeedVals;
	
	private GutState State;
	
	private void Start()
	{
		StartingY = transform.position.y;	
		State = GutState.StateArrived;
	}
	
	private void HandleStateMoving()
	{
		
		// Update the timer
		Timer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
		
		// If we reach 0, we have moved long enough so pick a new rest point
		if (Timer <= 0.0f)
		{
			// The state changes before the reversal checks, so this frame still applies a
			// velocity.
			State = GutState.StateArrived;
		}
		
		// If we moved past the negative Y range AND are still moving 'down'
		// flip the speed to move back towards our rest point
		if (YDelta < -RangeY.Max && YSpeed < 0.0f)
		{
			YSpeed = -YSpeed;
		}
		// If we moved past the positive Y range AND are still moving 'up'
		// flip the speed to move back towards the rest point
		if (YDelta > RangeY.Max && YSpeed > 0.0f)
		{
			YSpeed = -YSpeed;
		}
		
		// Apply the new velocity
		rigidbody.velocity = Vector3.up * YSpeed * ObstacleTimeManager.TimeScale;
	}
	
	private void HandleStateArrived()
	{
		// Pick a random rest point at either end of the range as our next target
		float FarthestRestPoint = Mathf.Sign(Random.value - 0.5f) * RangeY.Max;
		// Mathf.Sign returns 1 for 0, so the direction points toward the chosen end, or up when
		// already there. Speed is RandomValue times 30, e.g. 0.2 gives 6 units per second. Pausing
		// zeroes the velocity next frame and keeps YSpeed for Moving.
		YSpeed = Mathf.Sign(FarthestRestPoint - YDelta) * SpeedVals.RandomValue * 30.0f;
		
		// Set the timer for the pause around the rest point
		Timer = PauseTimerVals.RandomValue;
		
		// Pause at this point
		State = GutState.StatePausing;
		
		// Apply the speed
		rigidbody.velocity = Vector3.up * YSpeed * ObstacleTimeManager.TimeScale;
	}
	
	private void HandleStatePausing()
	{
		// Update the timer
		Timer -= Time.deltaTime * ObstacleTimeManager.TimeScale;
		
		// if the timer says we are done, continue moving
		if (Timer <= 0.0f)
		{
			State = GutState.StateMoving;
			
			// Reset the move timer
			Timer = TimerVals.RandomValue;
		}
		
		// make sure we dont move in 'Pausing' mode
		rigidbody.velocity = Vector3.zero;
	}
	
	private void Update()
	{
		if(Replay.Playing)
			return;
		
		// The offset from the start height is read before the handlers use it, and it must be
		// current for the reversal checks.
		YDelta = rigidbody.position.y - StartingY;
	
		switch (State)
		{
		case GutState.StateMoving:
			HandleStateMoving();
			break;
		case GutState.StateArrived:
			HandleStateArrived();
			break;
		case GutState.StatePausing:
			HandleStatePausing();
			break;
		}
	}
}
