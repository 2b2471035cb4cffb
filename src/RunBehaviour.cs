/*
 * Run state: it resumes and saves the shared run-cycle position like jog and walk. While a
 * quick-run powerup is active, every run clip plays faster. Every weak hit is escalated to a
 * strong hit. "Down" is wired by control-scheme events, either to the HUD slide or to the run-end
 * state.
 */
using UnityEngine;

/// <summary>
/// behaviour for when the character is considered running - beyond a jog
/// </summary>
public class RunBehaviour : StateBehaviour 
{
    /// <summary>
    /// Not read by any code.
    /// </summary>
    public float m_sprintJumpThreshold = 5f;

    public void Awake()
    {
        AddTransition("RunEnd", PlayerBehaviour.eJog);
        AddTransition("Left", PlayerBehaviour.eJog);
        AddTransition("Up", PlayerBehaviour.eRunningJumpStart);
        AddTransition("RightUp", PlayerBehaviour.eRunningJumpStart);
        AddTransition("LeftUp", PlayerBehaviour.eRunningJumpStart);

        transform.parent.GetComponent<InputHandler>().OnControlChanged += new InputHandler.ControlChangeEvent(OnControlChanged);
    }

    public override void EnterState()
    {
        base.EnterState();
        SetAnimPositionNormalised(Controller.RunAnimOffset);

        // With an active quick-run powerup whose SecondaryValue is 1.5, every run clip plays at
        // 1.5x. Without one, the speed stays at 1.
        float animSpeed = 1f;
        Powerup powerup = Controller.CheckPowerup(PowerupType.eQuickRun);
        if (powerup && powerup.IsActive)
        {
            animSpeed *= powerup.SecondaryValue;
        }
        SetAnimSpeed(animSpeed);
    }

    public override void ExitState()
    {
        // The offset is read before base.ExitState. Speeds are reset to 1 afterwards, so a powerup
        // speed-up does not carry into later plays of these clips.
        Controller.RunAnimOffset = GetAnimPositionNormalised();
        base.ExitState();
        SetAnimSpeed(1f);
    }

    public void Update()
    {
        UpdateSlopeAnimation();
        CheckForFalling();
    }

    /// <summary>
    /// Unlike jog and walk, there is no direction or height check here.
    /// </summary>
    public override void OnWeakPhysicsHit(int direction, int height)
    {
        OnStrongPhysicsHit();
    }

    public override void NotifyInput(string inputName)
    {
        DoTransition(inputName);
    }

    public void SetAnimSpeed(float n)
    {
        // Both balance clips are set, as the balance can change while the state runs.
        m_Animator[StableAnimation.name].speed = n;
        // The unsteady and slope clips are optional and skipped when null. StableAnimation must be
        // assigned.
        if (UnsteadyAnimation != null)
        {
            m_Animator[UnsteadyAnimation.name].speed = n;
        }
        if (UpSlopeAnimation != null)
        {
            m_Animator[UpSlopeAnimation.name].speed = n;
        }
        if (DownSlopeAnimation != null)
        {
            m_Animator[DownSlopeAnimation.name].speed = n;
        }
    }

    private void OnControlChanged(string id)
    {
        // Tap controls map "Down" to the HUD slide; other schemes map it to ending the run.
        SetTransition("Down", id == "TapControls" ? PlayerBehaviour.eHudSlide : PlayerBehaviour.eRunEnd);
    }
}
