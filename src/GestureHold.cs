/*
 * Reports a hold: a finger down for at least m_MinHoldTime, inside the screen area and within
 * SwipeSize of its start scores 1. Prediction sends PredictReference with ".Start", and release
 * sends it with ".End".
 */
using UnityEngine;

public class GestureHold : GestureBase
{
	public float m_MinHoldTime;

	private float m_GestureSqrLen;
	
	public override void Awake()
	{
		base.Awake();

		// Squared once here so CalculateProbability compares squared lengths without a square
		// root.
		m_GestureSqrLen = SwipeSize * SwipeSize;
	}
	
	public void Start()
	{
		InputType = GestureInputType.eHold;
	}

	public override void GestureReleased(FingerMovement fingerMovement)
	{
		ResponseHandler.HandleInput(PredictReference+".End", 1.0f);
	}

	public override void GesturePredicted(FingerMovement fingerMovement)
	{
		ResponseHandler.HandleInput(PredictReference+".Start", 1.0f);
	}

	public override float CalculateProbability(FingerMovement fingerMovement)
	{
		if(!IsEnabled || fingerMovement.DeltaTime < m_MinHoldTime)
			return 0;
		
		bool outOfAreaTolerance = fingerMovement.GestureDelta.sqrMagnitude > m_GestureSqrLen;
		bool isDown 			= fingerMovement.IsDown;
		bool inArea				= CheckArea(fingerMovement.CurrPos);
		
		bool failInput	= outOfAreaTolerance || !isDown || !inArea;
		return failInput ? 0 : 1;
	}
}
