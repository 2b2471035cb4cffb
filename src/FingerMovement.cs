/*
 * Holds one touch's start, previous and current positions and its start time, and derives movement
 * deltas, elapsed time and speed from them for the gesture classes to score.
 */
using UnityEngine;

/// <summary>
/// POCO object representing a finger the screen
/// </summary>
public class FingerMovement
{
	public Vector2 StartPos { get; set; }
	
	public Vector2 CurrPos { get; set; }
	
	public Vector2 PrevPos { get; set; }
	
	public float StartTime { get; set; }
		
	public Vector2 DeltaPos
	{
		get { return (CurrPos - PrevPos); }
	}
	
	public Vector2 GestureDelta
	{
		get { return (CurrPos - StartPos); }
	}
	
	public float DeltaTime
	{
		get 
		{ 
			// Elapsed time under float.Epsilon becomes 0.01 s, so Speed and SqrSpeed never divide
			// by zero.
			return (Time.time - StartTime) < float.Epsilon ? 0.01f : Time.time - StartTime;
		}
	}
	
	/// Return speed in pixels per second
	public float Speed
	{
		get { return GestureDelta.magnitude / DeltaTime; }
	}
	
	public float SqrSpeed
	{
		get { return GestureDelta.sqrMagnitude / DeltaTime; }
	}
		
	public bool IsDown { get; set; }
	
	public GestureBase Gesture { get; set; }

	public float Value { get; set; }

	public object UserData { get; set; }
}
