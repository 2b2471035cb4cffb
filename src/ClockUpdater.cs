/*
 * Each frame, forwards Unity's Update to the static IndependantClock.Update.
 */
using UnityEngine;

public class ClockUpdater : MonoBehaviour
{
	void Update ()
	{
		IndependantClock.Update ();
	}
}
