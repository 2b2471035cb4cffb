using UnityEngine;

/// <summary>
/// behaviour to get the char back to a state where he can move again.
/// </summary>
public class GetupBehaviour : StateBehaviour {
	/// <summary>
	/// if the char falls on it's back, he will kip up using this anim.
	/// </summary>
	public AnimationClip FaceUpAnim;

	/// <summary>
	/// speed multiplier for the get up anims.
	/// </summary>
	public float getupSpeed = 1f;

	/// <summary>
	/// the anim to play when the char climbs back up a ledge
	/// </summary>
	public AnimationClip ClimbUpEdgeAnim;

	/// <summary>
	/// delay between starting the get up anim and being able to input again.
	/// </summary>
	private float m_inputDelay;

	/// <summary>
	/// flag to cause the char to climb up the ledge rather than get up.
	/// </summary>
	public bool m_climbUpEdge;

	/// <summary>
	/// the time this state started
	/// </summary>
	internal float m_timeStarted;

	/// <summary>
	/// when this behaviour is triggered, it ignores collisions, this is the end time for them.
	/// this is because some of the getup anims do odd things with the root movement.
	/// </summary>
	internal static float s_ignoreCollisionTill;
	
    /// <summary>
    /// an anim that is currently playing that's causing the account of collisions to be ignored
    /// </summary>
    internal static AnimationClip s_ignoreCollisionAnim;

	/// <summary>
	/// Registers the same input transitions as idle except "LeftUp", so they only take effect once
	/// the input delay below has run out.
	/// </summary>
	public void Awake()
	{
		AddTransition("Up", PlayerBehaviour.eIdleJumpStart);
		AddTransition("Left", PlayerBehaviour.eBacktrack);
		AddTransition("Right", PlayerBehaviour.eWalk);
		AddTransition("RightUp", PlayerBehaviour.eIdleJumpForward);
		AddTransition("Down", PlayerBehaviour.eCrouch);
	}

	public override void EnterState()
	{
		m_timeStarted = Time.time;
		m_Animator.Stop();
		VelHandler.setSpeed(0f, false);

		// Only tells listeners ragdolling finished if the char was actually ragdolling when this
		// state began.
		if (m_Ragdoll.mRagdoll)
		{
			SendMessageUpwards("FinishedRagdolling", SendMessageOptions.DontRequireReceiver);
		}
		m_Ragdoll.Ragdoll(false, getupSpeed);

		float animSpeed = getupSpeed;

		// With the fast recovery powerup the anim speed scales by its value, e.g. getupSpeed 1 and
		// value 2 plays the get up at double speed and halves the input delay.
		Powerup powerup = Controller.CheckPowerup(PowerupType.eFastRecovery);
		if (powerup)
		{
			animSpeed *= powerup.Value;
			powerup.TriggerPower(m_Platformer.coreControlPoint.position, Quaternion.Euler(-90f, 0f, 0f), false);
		}

		// Climbing a ledge takes priority over the floor facing check; a positive facing uses the
		// stable anim, anything else the face up anim.
		if (m_climbUpEdge)
		{
			s_ignoreCollisionAnim = ClimbUpEdgeAnim;
		}
		else if (m_Ragdoll.GetOnFloorFacing() > 0)
		{
			s_ignoreCollisionAnim = StableAnimation;
		}
		else
		{
			s_ignoreCollisionAnim = FaceUpAnim;
		}

		PlayAnim(s_ignoreCollisionAnim, false);
		// The collision ignore window always lasts the full clip length at normal speed, even when
		// the anim is sped up.
		s_ignoreCollisionTill = Time.time + s_ignoreCollisionAnim.length;
		// Input opens halfway through the clip in real time, e.g. a 2 second clip at animSpeed 2
		// gives 1 / 2 = 0.5 seconds.
		m_inputDelay = s_ignoreCollisionAnim.length / 2f;
		m_inputDelay /= animSpeed;

		// All three get up clips get the speed, not just the one playing, so every get up clip
		// must be assigned or this indexing fails.
		m_Animator[ClimbUpEdgeAnim.name].speed = animSpeed;
		m_Animator[StableAnimation.name].speed = animSpeed;
		m_Animator[FaceUpAnim.name].speed = animSpeed;

		m_Ragdoll.IgnoreAnimationVelocity();

        CharacterMoodData mood = Controller.GetComponentInChildren<CharacterMoodData>();
        mood.SetMood(ECharacterMood.Normal, 0f);
	}

	/// <summary>
	/// Weak hits are ignored while getting up.
	/// </summary>
	public override void OnWeakPhysicsHit(int direction, int height)
	{
	}

	public void Update()
	{
		if (m_inputDelay > 0f)
		{
			m_inputDelay -= Time.deltaTime;
		}

		// When the get up anim ends the char returns to idle and stable balance.
		if (!m_Animator.isPlaying)
		{
			Controller.SetState(PlayerBehaviour.eIdle, BalanceState.eStable);
		}

		CheckForFalling();
	}

	public override void NotifyInput(string inputName)
	{
		// Input before the delay runs out is dropped, not queued.
		if (m_inputDelay <= 0f)
		{
			DoTransition(inputName);
		}
	}
}
