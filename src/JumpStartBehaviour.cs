using UnityEngine;

/// <summary>
/// jump start behaviour.
/// </summary>
public class JumpStartBehaviour : StateBehaviour {
	/// <summary>
	/// anim to play while mid air - cycle
	/// </summary>
	public AnimationClip m_MidAirAnimation;

	/// <summary>
	/// blend time for the jump anim.
	/// </summary>
	public float m_jumpBlendLength = 0.1f;

	/// <summary>
	/// what the running speed should be when going up a flat jump
	/// </summary>
	public Vector2 m_flatJumpSpeed;

	/// <summary>
	/// what the running speed should be when going up a jump facing left
	/// </summary>
	public Vector2 m_slopeUpJumpSpeed;

	/// <summary>
	/// what the running speed should be when going up a jump facing right
	/// </summary>
	public Vector2 m_slopeDownJumpSpeed;

	/// <summary>
	/// max amount of speed the char can gain/lose in air
	/// </summary>
	[SerializeField]
	private float m_airSpeed = 1.5f;

	/// <summary>
	/// delay before landing and jump input are handled
	/// </summary>
	private float m_startDelay;

	/// <summary>
	/// running speed before the jump start
	/// </summary>
	private float m_RunningSpeed;

	/// <summary>
	/// y position when the char leaves the ground.
	/// </summary>
	private float m_takeOffHeight;

	/// <summary>
	/// how much anim char is ragdolling when he lands. if it's over a certain amount he ragdolls on landing
	/// </summary>
	[SerializeField]
	private float m_ragdollThreshold;

	/// <summary>
	/// internal accumulator to track when the char loses control in the air
	/// </summary>
	private float m_animPoseWeight;

	/// <summary>
	/// Unused here; speed modifiers come from SetAttributeModifiers.
	/// </summary>
	public float m_unsteadyMultiplier = 1f;

	private Vector2 m_currentJumpSpeed = Vector2.zero;

	/// <summary>
	/// horizontal acceleration in air
	/// </summary>
	[SerializeField]
	private float m_airAcceleration = 2f;

	/// <summary>
	/// horizontal deceleration in air
	/// </summary>
	[SerializeField]
	private float m_airDeceleration = -2f;

	/// <summary>
	/// current rate of horizontal acceleration being applied.
	/// </summary>
	private float m_currentAirAcceleration = 0f;

	/// <summary>
	/// number of seconds required for the ducking in / out of anim to transition to the full dive.
	/// </summary>
	public float m_diveBlendMax = 0.2f;

	/// <summary>
	/// starting x speed
	/// </summary>
	private float m_baseAirSpeed = 0f;

	/// <summary>
	/// the delay required after a state ends to allow it to be triggered again.
	/// </summary>
	[SerializeField]
	private float m_jumpDelay;

	[SerializeField]
	private Color m_debugCurveColour;

	public bool m_sinDampen = true;

	private float m_xSpeedMod;
	private float m_ySpeedMod;
	private float m_unstMod;
	private float startJumpTime;
	private bool m_grappling;
	private float m_prevYSpeed = 0f;
	private float m_diveVelocityMult = 0f;

	/// <summary>
	/// Only these four jump states can turn into a dive; any other StateName gets no "Dive"
	/// transition.
	/// </summary>
	public void Awake()
	{
		if (StateName == PlayerBehaviour.eIdleJumpForward)
		{
			AddTransition("Dive", PlayerBehaviour.eDiveJogStart);
		}
		else if (StateName == PlayerBehaviour.eJogJumpStart)
		{
			AddTransition("Dive", PlayerBehaviour.eDiveJogStart);
		}
		else if (StateName == PlayerBehaviour.eRunningJumpStart)
		{
			AddTransition("Dive", PlayerBehaviour.eDiveJumpStart);
		}
		else if (StateName == PlayerBehaviour.eEagleJumpStart)
		{
			AddTransition("Dive", PlayerBehaviour.eDiveJumpStart);
		}
	}

	public override void EnterState()
	{
		Controller.RunAnimOffset = 0f;
		Controller.CurrentStability = BalanceState.eStable;
		m_currentAirAcceleration = 0f;


        // Must run before the blend is worked out because the blend depends on the multiplier.
        CalculateDiveSpeedMultiplier();

        float blend = m_jumpBlendLength;
        if (DiveFromJump)
        {
            // A dive from a slow jump blends longer, e.g. blend 0.1, max 0.2, multiplier 0.5 gives
            // 0.1 + 0.1 * 0.5 = 0.15 seconds.
            blend += (m_diveBlendMax - m_jumpBlendLength) * (1f - m_diveVelocityMult);
        }

		PlayStateAnimation(blend);

		StartJumpSequence();
		m_animPoseWeight = 0f;

		// Clears any buffered jump so it doesn't fire when this jump starts.
		m_Platformer.SetJumpTime(0f);

		// we don't want another jump triggering while on the way up
		FingerWatcher.Instance.ClearAllGesture("Up");
        FingerWatcher.Instance.ClearAllGesture("RightUp");
        FingerWatcher.Instance.ClearAllGesture("LeftUp");
		// Jump gestures are shrunk while in the air and set back to 112 by 120 on exit; the two
		// sizes must stay paired.
		FingerWatcher.Instance.SetGestureSize("LeftUp", 30f, 40f);
		FingerWatcher.Instance.SetGestureSize("RightUp", 30f, 40f);
		FingerWatcher.Instance.SetGestureSize("Up", 30f, 40f);
	}

	public override void ExitState()
	{
		base.ExitState();

        FingerWatcher.Instance.SetGestureSize("LeftUp", 112f, 120f);
        FingerWatcher.Instance.SetGestureSize("RightUp", 112f, 120f);
        FingerWatcher.Instance.SetGestureSize("Up", 112f, 120f);


		// Leaving while hanging from a ledge pushes the char onto it.
		if (m_grappling)
		{
			m_Platformer.PushTowardsLedge();
			m_grappling = false;
		}
	}

	public override void OnWeakPhysicsHit(int direction, int height)
	{
		// Any weak hit mid jump makes the char unsteady and airborne and counts as a hit taken.
		Controller.SetState(PlayerBehaviour.eAirborne, BalanceState.eUnsteady);
		LevelScores.Instance.TakenHit();

        AchievementManager.Instance.UpdateProgress("frequent_flyer", 1);
	}

	public override void OnStrongPhysicsHit()
	{
        AchievementManager.Instance.UpdateProgress("frequent_flyer", 1);
        (Controller.GetState(PlayerBehaviour.eAirborne) as AirborneBehaviour).IsDiving = IsDiving;
		base.OnStrongPhysicsHit();
	}

	public void Update()
	{
		m_startDelay -= Time.deltaTime;

            if (!CheckForGrapple())
            {
                // Once the char drops below take off height without diving or landing, he switches
                // to the falling forward pose.
                if (m_Platformer.coreControlPoint.position.y < m_takeOffHeight && !m_Platformer.onGround && !IsDiving && !m_Animator.IsPlaying("Falling_Forward"))
                {
                    m_Animator.CrossFade("Falling_Forward", 0.2f);
                }
            }


			// Steering can only move speed within m_airSpeed of the take off speed, e.g. base 4
			// gives a range of 2.5 to 5.5.
			float speed = Mathf.Clamp(VelHandler.TargetSpeed + m_currentAirAcceleration * Time.deltaTime, m_baseAirSpeed - m_airSpeed, m_baseAirSpeed + m_airSpeed);
			VelHandler.setSpeed(speed, true);

		// The 0.25 second delay keeps the take off frame's ground contact from counting as a
		// landing.
		if (m_Ragdoll != null && m_startDelay <= 0f && m_Platformer.onGround)
		{
			if (startJumpTime > 0f)
			{
				startJumpTime = 0f;
			}

			// Landing becomes airborne, which ragdolls, if the pose weight crosses the threshold;
			// the eagle jump always lands this way.
			if (Mathf.Abs(m_animPoseWeight) >= m_ragdollThreshold || StateName == PlayerBehaviour.eEagleJumpStart)
			{
				(Controller.GetState(PlayerBehaviour.eAirborne) as AirborneBehaviour).IsDiving = IsDiving;
				Controller.SetState(PlayerBehaviour.eAirborne);
			}
			else
			{
                // Holding down on landing stops the char and goes straight to crouch.
                if (FingerWatcher.Instance.IsGestureInProgress("Down"))
				{
					VelHandler.setSpeed(0f, false);
					Controller.SetState(PlayerBehaviour.eCrouch);
				}
				else if (VelHandler.BehaviourFromX() != PlayerBehaviour.eInvalid)
				{
					// need to set use movespeed back to the playerspeed incase we interrupted the jump
					if (Controller.PrevState != PlayerBehaviour.eInvalid)
					{
						VelHandler.setSpeed(m_RunningSpeed, true);
					}
					Controller.SetState(VelHandler.BehaviourFromX());

					// Walking lands with "Compression", faster states with "Compression_To_Move";
					// both blend in only if the falling pose is showing.
					string compression_anim = VelHandler.BehaviourFromX() == PlayerBehaviour.eWalk ? "Compression" : "Compression_To_Move";

					if (m_Animator["Falling_Forward"].weight > 0f)
					{
						m_Animator.CrossFade(compression_anim, 0.15f);
					}
					else
					{
						m_Animator.Play(compression_anim);
					}
					// The timer always uses the length of "Compression_To_Move", even when the
					// walk compression was played.
					Invoke("LandCrouchEnd", m_Animator["Compression_To_Move"].length - 0.15f);
				}
				else
					{
					VelHandler.setSpeed(0f, false);

					float fallingForwardWeight = m_Animator["Falling_Forward"].weight;
					if (fallingForwardWeight > 0f)
					{
						// A landing from the falling pose uses the compression clip in place of
						// the usual land anim.
						GetComponent<JumpLandBehaviour>().OverrideLanding(PlayerBehaviour.eIdle, m_Animator["Compression"].clip);
						Controller.SetState(PlayerBehaviour.eJumpLand);
					}
					else
					{
						Controller.SetState(PlayerBehaviour.eJumpLand);
					}
				}

                PlayerSounds sounds = Controller.GetComponent<PlayerSounds>();
				if (sounds)
				{
					sounds.Land();
				}
			}
		}

        CheckForOutOfWorldWipeout();

		// Fires once per jump, on the frame the vertical speed turns from rising to falling, if
		// the float powerup is active.
		if (m_prevYSpeed > 0f && m_Platformer.mainVelocity.y <= 0f)
		{
			Powerup powerup = Controller.CheckPowerup(PowerupType.eFloat);
			if (powerup && powerup.IsActive)
			{
				MainHUD hud = StageStateMachine.Instance.HUD.GetComponent<MainHUD>();
				hud.TriggerPowerup();
			}
		}

		m_prevYSpeed = m_Platformer.mainVelocity.y;
	}

	private void LandCrouchEnd()
	{
		// The state anim only returns if the char is still moving; other states keep their own
		// anim.
		if (Controller.CurrentState == PlayerBehaviour.eBacktrack || Controller.CurrentState == PlayerBehaviour.eWalk || Controller.CurrentState == PlayerBehaviour.eJog || Controller.CurrentState == PlayerBehaviour.eRun)
		{
			// this turns off the extra super xtreme filtering on the landing compression.
			Controller.GetState().PlayStateAnimation(0.15f);
		}
	}

	public override void NotifyInput(string inputName)
	{
		switch (inputName)
		{
			case "Right":
			case "RightKey":
				m_currentAirAcceleration = m_airAcceleration;
				break;
			case "Left":
			case "LeftKey":
				m_currentAirAcceleration = m_airDeceleration;
				break;
			case "RightReleased":
			case "LeftReleased":
				m_currentAirAcceleration = 0f;
				break;
			case "RightUp":
			case "LeftUp":
			case "Up":
			if (m_startDelay <= 0f)
			{
				m_Platformer.SetJumpTime(Time.time);
			}
			break;
		// Inputs other than steering and jump go to the transition table, e.g. "Dive".
		default:
			DoTransition(inputName);
			break;
		}
	}

	public Vector2 GetJumpSpeed()
	{
		PlatformCharacter platformChar = Controller.GetComponent<PlatformCharacter>();
		Vector3 slopeNormal = platformChar.standingOn.normal;
		Vector3 speed = Vector3.zero;

		// Float.Epsilon margins treat any nonzero normal x as a slope, so only exactly flat ground
		// uses the flat speed.
		if (slopeNormal.x < -float.Epsilon)
		{
			speed = m_slopeUpJumpSpeed;
		}
		else if (slopeNormal.x > float.Epsilon)
		{
			speed = m_slopeDownJumpSpeed;
		}
		else
		{
			speed = m_flatJumpSpeed;
		}
        
		if (GravityHack.Instance != null)
		{
			speed.y *= GravityHack.Instance.GlobalMultiplier;
		}

        // A dive from a jump moves x speed toward the flat jump speed and scales y by the
        // multiplier, e.g. velocity x 2, flat 6, multiplier 0.5 gives x 4.
        if (DiveFromJump)
        {
            float speedDif = m_flatJumpSpeed.x - m_Platformer.mainVelocity.x;
            speed.x = m_Platformer.mainVelocity.x + speedDif * m_diveVelocityMult;
            speed.y *= m_diveVelocityMult;
        }

		return speed;
	}

	private void CalculateDiveSpeedMultiplier()
	{
        m_diveVelocityMult = 0f;
        // Stays 0 unless the char is still rising, so diving on the way down adds no lift.
        if (DiveFromJump && m_Platformer.mainVelocity.y > 0f)
        {
            JumpStartBehaviour prevJump = Controller.GetState(Controller.PrevState) as JumpStartBehaviour;
            // The fraction of the previous jump's flat y speed still left, clamped to 0 to 1; the
            // previous state must be a JumpStartBehaviour.
            m_diveVelocityMult = Mathf.Clamp01(m_Platformer.mainVelocity.y / prevJump.m_flatJumpSpeed.y);

			if (m_sinDampen)
			{
				// A sine curve maps 0 to 1 onto a quarter wave, e.g. 0.5 becomes about 0.71, so
				// part of a jump's rise counts for more.
				m_diveVelocityMult = Mathf.Sin(m_diveVelocityMult * 90f * Mathf.Deg2Rad);
			}

        }
	}

    public void SetAttributeModifiers(float xMod, float yMod, float unstMod)
    {
        m_xSpeedMod = xMod;
        m_ySpeedMod = yMod;
        m_unstMod = unstMod;
    }

	private void StartJumpSequence()
	{
		startJumpTime = Time.time;

		if (!IsDiving)
		{
            PlayerSounds sounds = Controller.GetComponent<PlayerSounds>();
			if (sounds)
			{
				sounds.Jump();
            }
		}

		m_currentJumpSpeed = GetJumpSpeed();
		m_prevYSpeed = 0f;
		// Modifiers multiply the y jump speed, and their default is 0, so SetAttributeModifiers
		// has to be called before any jump.
		VelHandler.StartJump(m_currentJumpSpeed.y * m_ySpeedMod);
		VelHandler.SetSpeedModifiers(m_xSpeedMod, m_unstMod);

		// States with a zero flat x speed keep the current run speed plus the moving platform
		// velocity; the others use their set x speed.
		if (m_flatJumpSpeed.x != 0f)
		{
			m_RunningSpeed = VelHandler.XSpeed;
			m_baseAirSpeed = m_currentJumpSpeed.x;
			m_baseAirSpeed += m_Platformer.movingPlatformVel.x * m_Platformer.m_inheritXVelFromMovingPlatforms;
			VelHandler.setSpeed(m_baseAirSpeed, true);
		}
		else
		{
			m_baseAirSpeed = VelHandler.XSpeed + m_Platformer.movingPlatformVel.x;
			VelHandler.setSpeed(m_baseAirSpeed, true);
		}

		m_startDelay = 0.25f;

		// Take off height is used later to tell when the char has fallen below where he jumped
		// from.
		m_takeOffHeight = m_Platformer.coreControlPoint.position.y;

		if (m_MidAirAnimation != null)
		{
			m_Animator.PlayQueued(m_MidAirAnimation.name);
		}
	}

	private bool DiveFromJump
	{
		get
		{
			return IsDiving && (Controller.PrevState == PlayerBehaviour.eIdleJumpForward || Controller.PrevState == PlayerBehaviour.eJogJumpStart || Controller.PrevState == PlayerBehaviour.eRunningJumpStart || Controller.PrevState == PlayerBehaviour.eEagleJumpStart);
		}
	}

	public bool IsDiving
	{
		get
		{
			return StateName == PlayerBehaviour.eDiveJogStart || StateName == PlayerBehaviour.eDiveJumpStart;
		}
	}

	private bool CheckForGrapple()
	{
		if (!m_grappling && !IsDiving)
		{
			// Never grabs a ledge while still rising faster than 1.
			if (m_Platformer.mainVelocity.y > 1f)
			{
				return false;
			}

			Transform ledge;
			m_grappling = m_Platformer.CheckForledge(out ledge, 0.4f);
			if (m_grappling)
			{
				m_Animator.CrossFade("L_Shape_Pose", 0.15f);
				// Halves the vertical speed when a ledge is grabbed to soften the hang.
				m_Platformer.mainVelocity.y /= 2f;
			}
		}

		return m_grappling;
	}
}
