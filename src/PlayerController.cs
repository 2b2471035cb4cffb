/*
 * Runs the player's state machine and applies hat powerups. FinishSetup builds an array of
 * StateBehaviour components indexed by PlayerBehaviour value and disables them all. It then
 * applies character attributes, enters idle and creates the water particle pool. The SetState
 * overloads exit and disable the old state, then enable and enter the new one with the current
 * balance state. Balance (stable or unsteady) is held apart from the state, so a state can be
 * re-entered with a new balance; SetUnstableTimer starts a countdown that Update runs to zero.
 * FinishSetup must run before SetState, GetState(PlayerBehaviour) or OnDestroy, which use the
 * array and pool it creates.
 */
using UnityEngine;
using System;

public class PlayerController : MonoBehaviour 
{
    /// <summary>
    /// Set in FinishSetup, and cleared in OnDestroy only while it still points to this instance, so
    /// destroying an older player does not clear a newer one.
    /// </summary>
    public static PlayerController activePlayer;

    /// <summary>
    /// Static, so it is shared by all players. ApplyCharacterAttributes reads it only when it
    /// differs from 1.
    /// </summary>
    public static float globalSpeedScale = 1f;
    
	/// <summary>
	/// Indexed by (int)PlayerBehaviour. A slot with no matching component stays null, and the
	/// SetState(PlayerBehaviour ...) overloads check for that.
	/// </summary>
	StateBehaviour[] m_States;
    BalanceState m_BalanceState;
    StateBehaviour m_CurrentState;
    StateBehaviour m_PrevState;

    public GameObject m_BehaviourContainer;
    ParticlePool    m_waterParticlesPool;

	public PlayerBehaviour CurrentState
	{
		// Falls back to eIdle while no state has been entered yet.
		get { return m_CurrentState != null ? m_CurrentState.StateName : PlayerBehaviour.eIdle; }
	}

    public PlayerBehaviour PrevState
    {
        get { return m_PrevState != null ? m_PrevState.StateName : PlayerBehaviour.eIdle; }
    }
    
    public string CurrentStateName
    {
        get { return m_CurrentState != null ? m_CurrentState.Name : string.Empty; }
    }

	public BalanceState CurrentStability
	{
		get { return m_BalanceState; }
        set { m_BalanceState = value; }
	}

    public bool IsUnsteady
    {
        get { return m_BalanceState == BalanceState.eUnsteady; }
    }

    public StateBehaviour GetState()
    {
        return m_CurrentState;
    }

    public StateBehaviour GetState(PlayerBehaviour stateBehaviour)
    {
        // No range or null check: this returns null for a behaviour that has no component and
        // throws if FinishSetup has not built the array.
        return m_States[(int)stateBehaviour];
    }

    public bool IsInAir
    {
        get { return (m_CurrentState == null) ? false : m_CurrentState.AirborneState; }
    }

    public float UnstableTimer { get; private set; }
    public float RunAnimOffset { get; set; }

    Powerup m_Powerup;
    /// <summary>
    /// Enables the powerup, routes its start and end events to OnPowerupEvent, and gives its
    /// GameObject to Replay as the hat object.
    /// </summary>
    public void SetPowerup(Powerup p)
    {
        p.enabled = true;
        m_Powerup = p;
        p.PowerupEvent += OnPowerupEvent;
        GetComponentInChildren<Replay>().hatObject = p.gameObject;
    }
    public Powerup CheckPowerup(PowerupType type)
    {
        // Unity's implicit bool conversion treats a destroyed powerup the same as no powerup.
        return (m_Powerup && m_Powerup.CheckType(type)) ? m_Powerup : null;
    }
    public bool CheckPowerupType(PowerActiveMode mode)
    {
        return (m_Powerup && m_Powerup.CheckActiveMode(mode));
    }

	public Powerup HatPowerup
	{
		get { return m_Powerup; }
	}

    [SerializeField] private GameObject m_CameraRoot;
    public GameObject CameraRoot { get { return m_CameraRoot; } }

    // Powerup event returns whether or not to consume the powerup.
    bool OnPowerupEvent(PowerupType t, bool start, float v, float v2)
    {
        // slow time :  V = time scale
        //              V2 = camera zoom
        if (t == PowerupType.eSlowTime)
        {
            // Both the zoom and the time scale fall back to 1 when the effect ends (start is
            // false).
            Camera.main.GetComponent<PlatformerCamera>().SetZoom(start ? v2 : 1f);
            float ts = (start ? v : 1f);
            TimeManager.Instance.TargetTimeScale = ts;
            
            // Environment gravity follows the square of the time scale. For example, a time scale
            // of 0.5 gives a multiplier of 0.25, which returns to 1 at the end.
            GravityHack.Instance.EnvMultiplier = ts*ts;
            return true;
        }
        else if (t == PowerupType.eSpeedBoost)
        {
            VelocityHandler h = GetComponent<VelocityHandler>();
            // Applies multiplier v and auto-run while the boost is active, and resets both to
            // neutral when it ends.
            h.SetPowerupSpeedMultiplier(start ? v: 1f);
            // auto run - max speed without player input
            h.SetAutoRun(start);
            return true;
        }
        else if (t == PowerupType.eHighJump && start)
        {
            // Handled on start only. If the ragdoll is active, it is turned off, its velocity is
            // erased and every bone gets the eagle jump start speed before that state is entered
            // as stable.
            RagdollBlend ragdoll = GetComponent<RagdollBlend>();
            if (ragdoll.mRagdoll)
            {
                ragdoll.Ragdoll(false, 5f);
                ragdoll.EraseVel();
                // The cast assumes the eEagleJumpStart component is a JumpStartBehaviour.
                JumpStartBehaviour jsb = GetState(PlayerBehaviour.eEagleJumpStart) as JumpStartBehaviour;
                ragdoll.ApplyForceToAllBones(jsb.GetJumpSpeed(), ForceMode.VelocityChange);
            }

            SetState(PlayerBehaviour.eEagleJumpStart, BalanceState.eStable);
            return true;
        }
        else if (t == PowerupType.eQuickRun)
        {
            VelocityHandler h = GetComponent<VelocityHandler>();
            h.SetPowerupSpeedMultiplier(start ? v : 1f);
            
            // Animation speed changes only if the player is already running when the event fires.
            if (CurrentState == PlayerBehaviour.eRun)
            {
                RunBehaviour run = m_CurrentState as RunBehaviour;
                run.SetAnimSpeed(start ? v2 : 1f);
            }
            return true;
        }
        else if (t == PowerupType.eFloat && start)
        {
            // Override all controls to start the glide immediately.
            // Call miracle if we were jumping from a bounce volume
            if (m_CurrentState is JumpStartBehaviour ||
                (m_InBounceVolume && GetComponent<RagdollBlend>().mRagdoll))
            {
                // only do this if we're rising
                if (GetComponent<PlatformCharacter>().mainVelocity.y <= 0f)
                {
                    // Reached only when mainVelocity.y is zero or below. The glide then uses v as
                    // its gravity strength, the powerup's pending Cooldown invoke is cancelled,
                    // and returning true consumes the powerup.
                    GlideBehaviour glide = GetState(PlayerBehaviour.eGlide) as GlideBehaviour;

                    glide.SetGravityStrength(v);
                    SetState(PlayerBehaviour.eGlide, BalanceState.eStable);
                    m_Powerup.CancelInvoke("Cooldown");

                    return true;
                }
            }

            // When already gliding, only the cooldown is cancelled and the powerup stays
            // unconsumed.
            if (m_CurrentState is GlideBehaviour)
            {
                m_Powerup.CancelInvoke("Cooldown");
            }

            // just set active
            m_Powerup.IsActive = true;
            // Returning false leaves the powerup in place, just marked active.
            return false;
        }
        else if (t == PowerupType.eGhost)
        {
            RagdollBlend ragdoll = GetComponent<RagdollBlend>();
            // Ghost mode is switched on at start and off at end.
            ragdoll.SetGhost(start);
            return true;
        }

        // Unknown types, and the end events of eHighJump and eFloat, are not consumed.
        return false;
    }

    private bool m_InBounceVolume;
    public bool InBounceVolume
    {
        set
        {
            // Write-only. A false value also resets the level's bounce count.
            m_InBounceVolume = value;
			
			// Treat existing bounce combo as missed if we didn't bounce
			// recently enough
			if (!value)
				LevelScores.Instance.ResetBounceCount ();
        }
    }

	public void DrippingWet(){
		// Needs a child named CoreControlPoint; Find returns null without it, and the next line
		// would then throw.
		Transform t = transform.Find("CoreControlPoint");
		// The pooled particle is parented to the control point, placed 0.6 units up locally,
		// rotated and given unit scale.
		m_waterDrops = m_waterParticlesPool.Create(t.position, Quaternion.identity);
		m_waterDrops.transform.parent = t;
		
		Vector3 offset = Vector3.zero;
		offset.y += 0.6f;
		m_waterDrops.transform.localPosition = offset;
		m_waterDrops.transform.localRotation = Quaternion.Euler(270f, 270f, 0);
		m_waterDrops.transform.localScale = Vector3.one;
		
		// Stopped five seconds later by CancelDripping.
		Invoke("CancelDripping", 5f);
	}
	
	void CancelDripping()
	{
		// Stops emitting and detaches the particle from the player, so it no longer follows the
		// player.
		if (m_waterDrops) {
			m_waterDrops.GetComponent<ParticleSystem>().Stop();
			m_waterDrops.transform.parent = null;
			m_waterDrops = null;
		}
	}
	
    [SerializeField] private GameObject m_WaterDropPrefab;
    GameObject m_waterDrops;

	/***************************************************
		START
	****************************************************/
	FrameCounter fc;
	/// <summary>
	/// Must run once, before other use. It fills the state table, wires mood data into Replay,
	/// applies attributes, creates the water pool and makes this the active player.
	/// </summary>
	public void FinishSetup(CharacterAttributes attributes) {
        m_BalanceState = BalanceState.eStable;

        // index by highest state value
		PlayerBehaviour[] states = System.Enum.GetValues(typeof(PlayerBehaviour)) as PlayerBehaviour[];
		// GetValues returns the enum values sorted, so the last one is the largest. The array
		// length is that value plus 1; for example, a highest value of 20 gives 21 slots.
		m_States = new StateBehaviour[(int)states[states.Length-1] + 1];
        foreach(StateBehaviour s in m_BehaviourContainer.GetComponents<StateBehaviour>())
        {
            // With a duplicate name, the warning is logged and the later component replaces the
            // earlier one.
            if (m_States[(int)s.StateName] != null)
            {
                Debug.LogWarning("More than one state with name: " + s.StateName);
            }
            m_States[(int)s.StateName] = s;
            // States stay disabled until SetState enables one.
            s.enabled = false;

            s.Resolve();
        }
        
        // make sure mood data is hooked up
        CharacterMoodData mood = GetComponentInChildren<CharacterMoodData>();
        Replay replay = GetComponentInChildren<Replay>();
        // Hooked up only when both components are found.
        if (mood && replay)
        {
            replay.playerMood = mood;
        }

        ApplyCharacterAttributes(attributes);
        
        m_waterParticlesPool = ParticlePool.AddPool(m_WaterDropPrefab, 1);

        activePlayer = this;

		// The frame counter is looked up only when ShowFrameCounter is set. NotifyInput later uses
		// it for "ToggleFps".
		if(GameManager.Instance.ShowFrameCounter)
		{
			fc = GameObject.FindObjectOfType(typeof(FrameCounter)) as FrameCounter;

			if(fc && fc.removeHead)// make it possible to remove head
			{
				mood.RemoveHead();
			}
		}
	}

    void Update()
    {
        if (UnstableTimer > 0)
        {
            // Counts down and clamps at 0. For example, 0.3 remaining with a deltaTime of 0.5
            // gives 0.
            UnstableTimer=Mathf.Max(0, UnstableTimer-Time.deltaTime);
        }
    }

    /// <summary>
    /// Multiplies the current values, so each call compounds; FinishSetup calls it once.
    /// </summary>
    private void ApplyCharacterAttributes(CharacterAttributes attributes)
    {
        // Entering idle first means m_CurrentState is non-null before any balance-only SetState
        // call.
        SetState(PlayerBehaviour.eIdle);

        // For example, a max slope angle of 45 with grip 1.2 becomes 54.
        GetComponent<PlatformCharacter>().maxSlopeAngle *= attributes.m_grip;
        VelocityHandler h = GetComponent<VelocityHandler>();
        h.ApplyMovementStateModifier(PlayerBehaviour.eJog, attributes.m_jogSpeed, 1f);
        h.ApplyMovementStateModifier(PlayerBehaviour.eRun, attributes.m_sprintSpeed, attributes.m_acceleration);

        if(globalSpeedScale!= 1f)
        {
            foreach(PlayerBehaviour s in System.Enum.GetValues(typeof(PlayerBehaviour)))
            {
                // Runs over every enum value, including eJog and eRun, so those two get both their
                // attribute factor and the global scale.
                h.ApplyMovementStateModifier(s,globalSpeedScale,globalSpeedScale);
            }
            
            GetComponentInChildren<BacktrackBehaviour>().ScaleAnimSpeed(globalSpeedScale);
            GetComponentInChildren<WalkBehaviour>().ScaleAnimSpeed(globalSpeedScale);
            GetComponentInChildren<RunBehaviour>().ScaleAnimSpeed(globalSpeedScale);
            GetComponentInChildren<JogBehaviour>().ScaleAnimSpeed(globalSpeedScale);

            GetComponent<VelocityHandler>().m_speedThresholds.Acceleration *= globalSpeedScale;
            GetComponent<VelocityHandler>().m_speedThresholds.Deceleration *= globalSpeedScale;
        }

        JumpStartBehaviour[] jumpStates = GetComponentsInChildren<JumpStartBehaviour>();
        foreach (JumpStartBehaviour jss in jumpStates)
        {
            // Every jump start state, diving ones included, gets the jump values here.
            jss.SetAttributeModifiers(attributes.m_jumpDistance, attributes.m_jumpHeight, attributes.m_agility);
        }
        GetComponentInChildren<GetupBehaviour>().getupSpeed *= attributes.m_recovery;
    }

    /// <summary>
    /// Unlike ApplyCharacterAttributes, this recomputes from the prefab's base values, so repeated
    /// calls do not compound. Diving jump states get the dive values, and globalSpeedScale is not
    /// applied.
    /// </summary>
    public void UpdateAttributes(GameObject Prefab)
    {
        PlayerAttributes attributes = GetComponentInChildren<PlayerAttributes>();
        GetComponent<PlatformCharacter>().maxSlopeAngle = Prefab.GetComponent<PlatformCharacter>().maxSlopeAngle * attributes.m_grip;
        VelocityHandler prefabHandler = Prefab.GetComponent<VelocityHandler>();

        VelocityHandler h = GetComponent<VelocityHandler>();
        h.UpdateMovementStateModifier(prefabHandler, PlayerBehaviour.eJog, attributes.m_jogSpeed, 1f);
        h.UpdateMovementStateModifier(prefabHandler, PlayerBehaviour.eRun, attributes.m_sprintSpeed, attributes.m_acceleration);

        // The prefab's BehaviourContainer child supplies the base getup speed.
        Transform behav = Prefab.transform.Find("BehaviourContainer");
        JumpStartBehaviour[] jumpStates = GetComponentsInChildren<JumpStartBehaviour>();
        foreach (JumpStartBehaviour jss in jumpStates)
        {
            if (jss.IsDiving)
            {
                jss.SetAttributeModifiers(attributes.m_diveDistance, attributes.m_diveHeight, attributes.m_agility);
            }
            else
            {
                jss.SetAttributeModifiers(attributes.m_jumpDistance, attributes.m_jumpHeight, attributes.m_agility);
            }
        }
        GetComponentInChildren<GetupBehaviour>().getupSpeed = behav.GetComponent<GetupBehaviour>().getupSpeed * attributes.m_recovery;
    }

    public void OnDestroy()
    {
        // Global HACK
        if (activePlayer == this)
        {
            activePlayer = null;
        }
        // The water particle pool is cleared along with the player.
        m_waterParticlesPool.Clear();
    }

    public void OnStrongPhysicsHit(Vector3 hitPoint)
    {
        GetState().OnStrongPhysicsHit();
    }
    
    public void SetState(PlayerBehaviour newState)
    {
        // An unknown state logs a warning and keeps the current state.
        if (m_States[(int)newState] == null)
        {
            Debug.LogWarning("Attempting to transition to unknown state '"+newState+"'");
            return;
        }
        
        SetState(m_States[(int)newState]);
    }

    public void SetState(StateBehaviour newState)
    {
        // The old state is exited, disabled and remembered as the previous state before the new
        // one is enabled with the current balance and entered.
        if (m_CurrentState != null)
        {
            m_CurrentState.ExitState();
            m_CurrentState.enabled = false;
            
            m_PrevState = m_CurrentState;
        }

        m_CurrentState = newState;
        m_CurrentState.EnableState(m_BalanceState);
        m_CurrentState.EnterState();

        // Every state that is entered is reported to the tutorial when one exists.
        if (StageStateTutorial.Instance) {
            StageStateTutorial.Instance.RegisterPlayerState(m_CurrentState.StateName);
        }
    }

    public void SetUnstableTimer(float t)
    {
        // Switches the current state to unsteady only if it is not already unsteady. The timer is
        // always overwritten with t.
        if (m_BalanceState != BalanceState.eUnsteady)
        {
            SetState(m_CurrentState, BalanceState.eUnsteady);
        }
        UnstableTimer = t;
    }

    public void SetState(PlayerBehaviour newState, BalanceState balState)
    {
        if (m_States[(int)newState] == null)
        {
            Debug.LogWarning("Attempting to transition to unknown state '"+newState+"'");
            return;
        }
        
        StateBehaviour newStateBehaviour = m_States[(int)newState];
        SetState(newStateBehaviour , balState);
    }

    public void SetState(StateBehaviour newState , BalanceState balState )
    {
        // Does nothing when both the state and the balance are unchanged.
        if(newState == m_CurrentState && balState == m_BalanceState ) return;

        // Balance is stored before SetState(newState) runs, so the new state is enabled with the
        // new balance.
        m_BalanceState = balState;
        if (balState == BalanceState.eStable) {
            // Becoming stable clears any remaining unstable time.
            UnstableTimer = 0f;
        }
        if(newState != m_CurrentState)
        {
            SetState(newState);
        }
        else if(m_CurrentState.HasUnsteadyAnim)
        {
            // Same state with a new balance: it is re-enabled and re-entered only if it has an
            // unsteady animation. Otherwise only m_BalanceState changes.
            m_CurrentState.EnableState(balState);
            m_CurrentState.EnterState();
           
        }
    }

    public void SetState(BalanceState balState)
    {
        SetState(m_CurrentState, balState);
    }

    public Vector3 Velocity
    {
        // Forwards to PlatformCharacter.mainVelocity and looks the component up on each access.
        get { return GetComponent<PlatformCharacter>().mainVelocity;  }
        set { GetComponent<PlatformCharacter>().mainVelocity = value;  }
    }

    public void NotifyInput(string inputName)
    {
        if (m_CurrentState != null)
        {
            m_CurrentState.NotifyInput(inputName);
        }

		// "ToggleFps" toggles the counter only if FinishSetup found one.
		if(fc && inputName == "ToggleFps"){
			fc.ToggleDisplay();
		}
    }
}
