using UnityEngine;

/// <summary>
/// behaviour for when the char is gliding
/// </summary>
public class GlideBehaviour : StateBehaviour
{
    /// <summary>
    /// acceleration when steering
    /// </summary>
    [SerializeField]
    private float m_airAcceleration = 5f;

    /// <summary>
    /// deceleration when steering
    /// </summary>
    [SerializeField]
    private float m_airDeceleration = -5f;

    /// <summary>
    /// max amount of speed that can be gained above the min when steering.
    /// </summary>
    [SerializeField]
    private float m_airSpeed = 1.5f;

    /// <summary>
    /// minimum speed, char can't go slower than this.
    /// </summary>
    [SerializeField]
    private float m_minGlideSpeed = 3f;

    /// <summary>
    /// current acceleration to gain speed.
    /// </summary>
    private float m_currentAirAcceleration;

    /// <summary>
    /// delay before landing and jump input are handled
    /// </summary>
    private float m_startDelay;

    /// <summary>
    /// speed the glide starts off with
    /// </summary>
    private float m_baseAirSpeed;

    /// <summary>
    /// Gravity scale passed to the platformer on entering the glide; changing it only affects later
    /// glides.
    /// </summary>
    private float m_gravityStrength = 0.5f;
    
    public override void EnterState()
    {
        // Leaving a ragdoll straight into a glide also clears the leftover ragdoll velocity.
        if (m_Ragdoll.mRagdoll)
        {
            m_Ragdoll.Ragdoll(false, 5f);
            m_Ragdoll.EraseVel();
        }

        base.EnterState();
        // Vertical velocity is zeroed before gravity is reduced so the glide starts level instead
        // of keeping fall speed.
        m_Platformer.mainVelocity.y = 0f;
        m_Platformer.EditGravity(m_gravityStrength);
        m_currentAirAcceleration = 0f;
        // For 0.25 seconds after entering, ground contact and jump input are ignored so the glide
        // isn't ended straight away.
        m_startDelay = 0.25f;
        // The upper speed limit is fixed at min glide speed plus m_airSpeed, e.g. 3 + 1.5 = 4.5.
        m_baseAirSpeed = m_minGlideSpeed;
    }

    public override void ExitState()
    {
        base.ExitState();
        // Undoes the gravity change made on entering.
        m_Platformer.CancelFloating();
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
                // Jump input only registers after the starting delay has passed.
                if (m_startDelay <= 0f)
                {
                    m_Platformer.SetJumpTime(Time.time);
                }
                break;

            case "Dive":
            case "DownKey":
                m_Animator.CrossFade("Dive_Cycle", 0.4f);
                break;
        }
    }

    public void Update()
    {
        m_startDelay -= Time.deltaTime;
        // Speed is clamped between the min glide speed and base plus m_airSpeed, so steering left
        // can never slow the glide below the minimum.
        float speed = Mathf.Clamp(VelHandler.TargetSpeed + m_currentAirAcceleration * Time.deltaTime, m_minGlideSpeed, m_baseAirSpeed + m_airSpeed);
        
        print(speed);
		VelHandler.setSpeed(speed, true);
		// Landing from a glide always goes to the airborne state flagged as diving.
		if (m_startDelay <= 0f && m_Platformer.onGround)
		{
			(Controller.GetState(PlayerBehaviour.eAirborne) as AirborneBehaviour).IsDiving = true;
			Controller.SetState(PlayerBehaviour.eAirborne);
		}

        CheckForOutOfWorldWipeout();
    }

    public void SetGravityStrength(float strength)
    {
        m_gravityStrength = strength;
    }
}
