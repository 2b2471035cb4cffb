/*
 * Scores a swipe by how closely the finger's path from its start matches m_Direction. On
 * prediction, release or finish, it reports the finger's SqrSpeed divided by the screen area.
 */
using System;
using UnityEngine;

public class GestureSwipePartial : GestureBase
{
	public Vector2 m_Direction;

	public override void Awake()
	{
		base.Awake();
		
		// Normalised once so the dot product in CalculateProbability is the cosine of the angle
		// between the two directions.
		m_Direction.Normalize();
	}
	
	public void Start()
	{
		InputType = GestureInputType.eSwipe;
	}
	
	public override void GestureFinished(FingerMovement fingerMovement)
	{
		if(CheckGestureType(GestureInput.GestureType.eFinish))
			OnGestureComplete(fingerMovement,null);
	}
	
	public override void GestureReleased (FingerMovement fingerMovement)
	{
		if(!string.IsNullOrEmpty(ReleasedReference))
			OnGestureComplete(fingerMovement,ReleasedReference);
	}
	
	public override void GesturePredicted(FingerMovement fingerMovement)
	{
		if(!string.IsNullOrEmpty(PredictReference))
			OnGestureComplete(fingerMovement,PredictReference);
	}

	public override float CalculateProbability(FingerMovement fingerMovement)
	{
		if(!IsEnabled || !CheckArea(fingerMovement.StartPos))
			return 0;

		var dir = fingerMovement.GestureDelta;
		
		// Paths shorter than SwipeSize score 0 whatever their direction.
		if(dir.sqrMagnitude < SwipeSize * SwipeSize)
			return 0;
		
		var varyDir 		= dir.normalized;
		// Ranges from -1 to 1: a swipe straight along m_Direction scores 1, and a perpendicular
		// one scores 0.
		float likelihood 	= Vector2.Dot(m_Direction, varyDir);
		return likelihood;
	}
	
	private void OnGestureComplete(FingerMovement fingerMovement, string reference)
	{
		float screenArea	= Screen.height * Screen.width;
		// For example, 100 px over 0.5 s on a 1000×500 screen gives 10000 / 0.5 / 500000 = 0.02.
		float value			= (fingerMovement.SqrSpeed) / (screenArea);
		ResponseHandler.HandleInput(reference, value);
	}
}
