/*
 * Detects a repeat tap by remembering each finger it scores. The first CalculateProbability call
 * for a finger only records it and its start time. Later calls pass while the touch stays quick,
 * still and in the area. Update drops entries older than m_MinTapTime and force-releases the ones
 * this gesture owns.
 */
using UnityEngine;
using System.Collections.Generic;

public class GestureMultiTap : GestureBase
{
	public float m_MinTapDistance;
	public float m_MinTapTime;

	private class _userData
	{
	    public float StartTime;
	}

	private List<FingerMovement> m_Gestures;

	public override void Awake()
	{
		base.Awake();
		RequireUpdate = true;
		m_Gestures = new List<FingerMovement>();
	}

	public void Start()
	{
		InputType = GestureInputType.eTap;
	}

	public void Update()
	{
		// Expired entries are collected first and removed after the loop, since removing from
		// m_Gestures while iterating it would throw.
		List<FingerMovement> released = new List<FingerMovement>();

		foreach (var finger in m_Gestures)
		{
			bool hasExpired = finger.DeltaTime >= m_MinTapTime;

			// Every expired entry is dropped; only those owned by this gesture are force-released.
			if (hasExpired)
			{
				if (finger.Gesture == this)
					FingerWatcher.Instance.ForceReleaseGesture(finger);
				released.Add(finger);
				finger.UserData = null;
			}
		}

		foreach (var finger in released)
		{
			m_Gestures.Remove(finger);
		}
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
		if(!IsEnabled)
			return 0;

		bool gestureUnknown = !m_Gestures.Contains(fingerMovement);

		// A finger seen for the first time is stored with its current StartTime and always scores
		// 0 on this call.
		if (gestureUnknown)
		{
			m_Gestures.Add(fingerMovement);
			fingerMovement.UserData = new _userData();
			(fingerMovement.UserData as _userData).StartTime = fingerMovement.StartTime;
		}

		float minDistance = m_MinTapDistance;
		
		bool isStill	= fingerMovement.DeltaPos.sqrMagnitude < minDistance*minDistance;
		// Uses a 0.001 s margin that the time test in Release lacks.
		bool isQuick = fingerMovement.DeltaTime < m_MinTapTime - 0.001f;
		bool inArea	= CheckArea(fingerMovement.CurrPos);
		// Tapping the screen in quick succession may end up re-using the same gesture
		// In order to detect this, gesture movement has a user data slot we can use
		// to use as an ID marker. 
		bool sameStartTime = fingerMovement.StartTime == (fingerMovement.UserData as _userData).StartTime;
		
		// Passes only when a known FingerMovement comes back with a StartTime different from the
		// recorded one, that is, a new touch reusing the object before expiry.
		bool pass	= isQuick && isStill && inArea && !gestureUnknown && !sameStartTime;
		// A pass scores SwipeSize rather than 1: with globalScale at 0.5 and a cutoff of 40, it
		// scores 20.
		return pass ? SwipeSize : 0;	
	}

	public override bool Release(FingerMovement fingerMovement)
	{
		float minDistance = m_MinTapDistance;
		
		bool isStill	= fingerMovement.DeltaPos.sqrMagnitude < minDistance*minDistance;
		bool isQuick = fingerMovement.DeltaTime < m_MinTapTime;
		bool inArea	= CheckArea(fingerMovement.CurrPos);
		
		// Returns false only for a still, quick, in-area touch.
		return !(isStill && isQuick && inArea);
	}
}
