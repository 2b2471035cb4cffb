/*
 * Holds per-player tuning values and sound sets as serialized fields that can be edited in the
 * Inspector; it has no behaviour of its own, so other components must read these fields.
 */
using UnityEngine;

public class PlayerAttributes : MonoBehaviour {
	
	public float m_jumpHeight = 1.0f;
	public float m_jumpDistance = 1.0f;
	
	[SerializeField]
	public RandomSound JumpSound;

	[SerializeField]
	public RandomSound LandSound;

	[SerializeField]
	public RandomSound HitSound;
	
	[SerializeField]
	public RandomSound WipeoutSound;

	[SerializeField]
	public float BigSplashSpeed ;


	public float m_jogSpeed = 1.0f;
	public float m_sprintSpeed = 1.0f;
	public float m_acceleration = 1.0f;
	
	public float m_grip = 1.0f; //between 0 & 1
	
	public float m_stability = 1.0f;
	public float m_recovery = 1.0f;
	public float m_agility = 1.0f;
	
	public float m_diveHeight = 1.0f;
	public float m_diveDistance = 1.0f;
	
}
