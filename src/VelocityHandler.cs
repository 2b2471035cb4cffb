/*
 * Drives the player's horizontal speed. An integer level from -1 to 3 (backtrack, idle, walk, jog,
 * run) is stepped by Left and Right inputs, and each level also sets FingerWatcher gesture sizes.
 * Each Update picks the MovementState for the player's current behaviour, derives a target from
 * the ground slope, ramps the speed toward it and writes it into the player's x velocity. Without
 * input, the player skids to a stop. Impulses gathered during the frame are applied once at its
 * end. Awake needs a CourseDescriptor in the scene.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class VelocityHandler : MonoBehaviour
{
    /// <summary>
    /// Limit on the magnitude of the scaled target speed in UpdateSpeed.
    /// </summary>
    public float m_absMaxSpeed = 100.0f;

    /// <summary>
    /// Signals which x value we're on
    /// </summary>
    public string m_upperSignal;
    public string m_lowerSignal;

    [Serializable]
    public class MovementState
    {
        /// <summary>
        /// Key into m_stateDictionary; Awake uses Dictionary.Add, so two states with the same Name
        /// throw.
        /// </summary>
        public PlayerBehaviour Name;
        public float MinSpeed;
        public float MaxSpeed;
        public float StartSpeed;

        /// <summary>
        /// GetTargetSpeed uses SlopeUpMax when the ground normal's x is negative and SlopeDownMax
        /// when it is positive.
        /// </summary>
        public float SlopeUpMax;
        public float SlopeDownMax;

        /// <summary>
        /// The speed modifier is copied into m_currentSpeedMod on each state change; the
        /// acceleration modifier scales Acceleration every frame.
        /// </summary>
        public float m_speedModifier = 1;
        public float m_accelerationModifier = 1;
    }
    public MovementState[] m_states;

    private Dictionary<PlayerBehaviour, MovementState> m_stateDictionary;

    [Serializable]
    public class GetsureSizes
    {
        public float LeftGestureSize;
        public float LeftGestureSizePad;
        public float RightGestureSize;
        public float RightGestureSizePad;
    }
    /// <summary>
    /// Indexed by level + 1, so five entries are needed: index 0 for backtrack (-1) through index 4
    /// for run (3).
    /// </summary>
    public GetsureSizes[] m_gestureSizes;

    [Serializable]
    public class SpeedValues
    {
        public float Acceleration;
        public float Deceleration;
    }
    /// <summary>
    /// Rates in speed units per second, used as the step size in UpdateSpeed.
    /// </summary>
    public SpeedValues m_speedThresholds;

    public float skidBlendFlat = 0.04f;
    public float skidBlendSlope = 0.15f;
    public float m_unsteadyMultiplier;
    /// <summary>
    /// Overwritten in Awake with 0.5 behind the race start; backward movement stops at or behind
    /// it.
    /// </summary>
    public float m_minimumX;

    private Vector3 m_platformNormal = Vector3.zero;
    /// <summary>
    /// 1 means no boost; it adds n-1 to the speed multiplier and also scales each acceleration
    /// step.
    /// </summary>
    private float m_powerupMultiplier = 1;

    /// <summary>
    /// The x movement that maps to forward 
    /// </summary>
    [SerializeField]
    private float m_speed = 0;
    /// <summary>
    /// Unscaled target; the multiplier is applied in UpdateSpeed.
    /// </summary>
    private float m_targetSpeed = 0;

    private MovementState m_currentState;
    private PlayerController m_player;
    private PlatformCharacter m_platformCharacter;

    private Vector3 m_impulse;
    private bool m_isDecelerating;

    /// <summary>
    /// Current control level, -1 to 3.
    /// </summary>
    private int m_currentXInput;
    private bool m_ignoreSpeedMultiplier;
    private bool m_autoRun;
    private bool sliding = false;


    #region We initialise modifier values to x state and store them locally.
    //api modifiers
    private float m_currentUnstMod;
    private float m_currentSpeedMod;
    #endregion


    public void Awake()
    {   
        m_stateDictionary = new Dictionary<PlayerBehaviour, MovementState>();
        foreach (var state in m_states)
        {
            m_stateDictionary.Add(state.Name, state);
        }

        m_player = GetComponent<PlayerController>();
        m_platformCharacter = GetComponent<PlatformCharacter>();

        // Requires a CourseDescriptor in the scene when Awake runs.
        m_minimumX = (FindObjectOfType(typeof(CourseDescriptor)) as CourseDescriptor).StartRacePosition.position.x - 0.5f;
    }

    #region Conversion functions

    public PlayerBehaviour BehaviourFromX()
    {
        return XInputToBehaviour(m_currentXInput);
    }

    /// <summary>
    /// Below 0 gives backtrack, 0 idle, 1 walk, 2 jog, and any value above 2 run.
    /// </summary>
    private PlayerBehaviour XInputToBehaviour(int x)
    {
        if (x < 0)
        {
            return PlayerBehaviour.eBacktrack;
        }
        else if (x == 0)
        {
            return PlayerBehaviour.eIdle;
        }
        else if (x == 1)
        {
            return PlayerBehaviour.eWalk;
        }
        else if (x == 2)
        {
            return PlayerBehaviour.eJog;
        }
        return PlayerBehaviour.eRun;
    }

    /// <summary>
    /// Getup and jump-land count as level 0; any other behaviour returns fallback, which callers
    /// set to 999 to mean that the behaviour has no level.
    /// </summary>
    private int BehaviourToX(PlayerBehaviour i, int fallback )
    {
        switch (i)
        {
            case PlayerBehaviour.eBacktrack:
                return -1;
            case PlayerBehaviour.eIdle:
                return 0;
            case PlayerBehaviour.eWalk:
                return 1;
            case PlayerBehaviour.eJog:
                return 2;
            case PlayerBehaviour.eRun:
                return 3;
            case PlayerBehaviour.eGetup:
                return 0;
            case PlayerBehaviour.eJumpLand:
                return 0;
        }
        return fallback;
    }

    /// <summary>
    /// A backward request at or behind m_minimumX is clamped to idle.
    /// </summary>
    private void SetControlX(int x)
    {
        if (x < 0)
        {
            if (m_platformCharacter.coreControlPoint.position.x <= m_minimumX)
            {
                x = 0;
            }
        }
        m_currentXInput = x;

        // Update finger input
        GetsureSizes sizes = m_gestureSizes[m_currentXInput + 1];

        FingerWatcher.Instance.SetGestureSize("Left", sizes.LeftGestureSize, sizes.LeftGestureSizePad);
        FingerWatcher.Instance.SetGestureSize("Right", sizes.RightGestureSize, sizes.RightGestureSizePad);
    }

    #endregion

    /// <summary>
    /// Recieve signals from InputHandler to change X target velocity
    /// </summary>
    public bool NotifyInput(string inputName)
    {
        if (m_autoRun)
        {
            return false;
        }

        // Left from walk (1) goes straight to backtrack, skipping idle, and does nothing at -1;
        // Right from -1 goes straight to walk and stops at run (3).
        if (inputName == "Left")
        {
            if (m_currentXInput == 1)
            {
                SetControlX(-1);
            }
            else if (m_currentXInput > -1)
            {
                SetControlX(m_currentXInput - 1);
            }
        }
        else if (inputName == "Right") //if the player inputs forward
        {
            if (m_currentXInput == -1)
            {
                SetControlX(1);
            }
            else if (m_currentXInput < 3)
            {
                SetControlX(m_currentXInput+1);
            }
        }
        else
        {
            return false;
        }
        // A step up or down ends a skid.
        m_isDecelerating = false;

        //say if we handle the input.
        return BehaviourToX(m_player.CurrentState, 999) != 999;
    }

    /// <summary>
    /// True forces the run level and makes NotifyInput and the skid logic ignore input; false
    /// leaves the level where it is.
    /// </summary>
    public void SetAutoRun(bool val)
    {
        if (val)
        {
            SetControlX(3);
        }
        m_autoRun = val;
    }

    public void Update()
    {
        bool decelerating = false;

        if (sliding)
        {
            m_speedThresholds.Deceleration = m_speedThresholds.Acceleration = 6;
            if(!m_player.IsInAir && m_platformCharacter.onGround)
            {
                m_speed += - GravityHack.Instance.PlayerGravity.y * Time.deltaTime * m_platformCharacter.standingOn.normal.x;
            }
        }


        if (!m_autoRun)
        {
            // && binds tighter than ||, so a skid begins if one is already running, if InputState
            // is false, or if DecelWithNoInput is set with no key, no gesture and a nonzero speed.
            if (m_isDecelerating || !GetComponent<InputHandler>().InputState || FingerWatcher.Instance.DecelWithNoInput && 
                !Input.anyKey && ! FingerWatcher.Instance.IsAnyGestureInProgress && Mathf.Abs(m_speed) > float.Epsilon)
            {
                // A skid goes on until the speed reaches 0 or a step; a jump or a fall ends it.
                decelerating = m_isDecelerating = !m_player.IsInAir;

                if (!m_player.IsInAir)
                {
                    m_targetSpeed = 0.0f;
                }
                
                // Each skid frame resets the control level to idle.
                SetControlX(0);

                if (m_currentState != null)
                {
                    // Jog and run skids cross-fade into the stop animation, with the longer
                    // skidBlendSlope when the ground's normal x is at least 0.1, then queue
                    // StandReady.
                    if (m_currentState.Name == PlayerBehaviour.eJog || m_currentState.Name == PlayerBehaviour.eRun)
                    {
                        if (m_platformCharacter.onGround)
                        {
                            if (Mathf.Abs(m_platformCharacter.standingOn.normal.x) >= 0.1F)
                                RagdollBlend.activePlayer.animClone.animation.CrossFade("Jog_Sprint_To_Stop", skidBlendSlope);
                            else
                                RagdollBlend.activePlayer.animClone.animation.CrossFade("Jog_Sprint_To_Stop", skidBlendFlat);
                        }
                        else
                            RagdollBlend.activePlayer.animClone.animation.CrossFade("Jog_Sprint_To_Stop", skidBlendFlat);

                        RagdollBlend.activePlayer.animClone.animation.PlayQueued("StandReady");
                    }
                }

                if (!m_player.IsInAir)
                {
                    // Deceleration only happens on the ground.
                    UpdateSpeed(m_speedThresholds.Deceleration);
                }
            }
        }

        // A grounded skid writes the already decelerated speed into the velocity and forces the
        // idle behaviour.
        if (!m_autoRun && decelerating && !m_player.IsInAir)
        {
            PlayerBehaviour state = m_player.CurrentState;

            if (m_stateDictionary.ContainsKey(state))
            {
                m_currentState = m_stateDictionary[state];
            }
            else
            {
                m_currentState = null;
            }

            Vector3 velocity = m_player.Velocity;
            velocity.x = m_speed;
            m_player.Velocity = velocity;

            if(m_player.CurrentState != PlayerBehaviour.eIdle)
            { 
                m_player.SetState(PlayerBehaviour.eIdle);
            }
        }
        else
        {
            //if the state has been changed by the collider's changestate.
            PlayerBehaviour state = m_player.CurrentState;
            // On a state change, the speed is reset: idle jumps to StartSpeed, a target slower
            // than the current speed drops the speed to the scaled target, and a speed below
            // MinSpeed rises to MinSpeed, or to the scaled target with an active QuickRun powerup.
            if ((m_currentState == null || m_currentState.Name != state))
            {
                if (m_stateDictionary.ContainsKey(state))
                {
                    m_currentState = m_stateDictionary[state];
                    m_targetSpeed = GetTargetSpeed(m_platformNormal);

                    ResetModifiers();

                    if (!sliding)
                    {
                        if (state != PlayerBehaviour.eIdle)
                        {
                            if (Mathf.Abs(m_targetSpeed) < Mathf.Abs(m_speed))
                            {
                                m_speed = m_targetSpeed * GetSpeedMultiplier();
                            }
                            // Ensure we're going as fast as minimum required
                            else if (m_speed < m_currentState.MinSpeed || (m_currentState.MinSpeed < 0.0f && m_speed > m_currentState.MinSpeed))
                            {


                                Powerup powerup = m_player.CheckPowerup(PowerupType.eQuickRun);
                                if (powerup && powerup.IsActive)
                                {
                                    m_speed = m_targetSpeed * GetSpeedMultiplier();
                                }
                                else
                                {
                                    m_speed = m_currentState.MinSpeed;
                                }
                            }

                        }
                        else
                        {
                            m_speed = m_currentState.StartSpeed;
                        }
                    }

                                           
                }
                else
                {
                    // For behaviours without a MovementState, m_targetSpeed keeps its last value
                    // and acceleration uses a modifier of 1.
                    m_currentState = null;
                }
            }

            //stop the player when he's going backwards and has hit the minimum game point. 
            if (m_speed < 0.0f)
            {
                // Backward motion at the course start is stopped and the level is set back to
                // idle.
                if(m_platformCharacter.coreControlPoint.position.x <= m_minimumX)
                {
                    if (m_player.CurrentState == PlayerBehaviour.eBacktrack)
                    {
                        m_player.SetState(PlayerBehaviour.eIdle);
                    }
                    m_speed = 0.0f;
                    SetControlX(0);
                }
            }

            Vector3 normal = m_platformCharacter.standingOn.normal;
            // The target is recomputed only when the slope's normal x changes by more than
            // float.Epsilon since the last frame.
            if (m_currentState != null && (normal.x > m_platformNormal.x + float.Epsilon || normal.x < m_platformNormal.x - float.Epsilon))
            {
                m_targetSpeed = GetTargetSpeed(normal);
            }
            m_platformNormal = normal;

            UpdateSpeed(m_speedThresholds.Acceleration * (m_currentState != null ? m_currentState.m_accelerationModifier : 1f));

            Vector3 velocity = m_player.Velocity;
            velocity.x = m_speed;
            m_player.Velocity = velocity;

            //Apply one X level a frame
            int xLevel = BehaviourToX(m_player.CurrentState, 999);
            if (xLevel != 999)
            {
                xLevel = BehaviourToX(m_player.CurrentState, m_currentXInput);
                if (xLevel < m_currentXInput)
                {
                    m_player.NotifyInput("Right");
                }
                else if (xLevel > m_currentXInput)
                {
                    m_player.NotifyInput("Left");
                }
            }
        }
                
        if (m_impulse.sqrMagnitude > 0.0f)
        {
            // An upward impulse has the current vertical velocity subtracted; for example, height
            // 10 while falling at -3 gives 13.
            if (m_impulse.y > 0.0f)
            {
                m_impulse.y -= m_platformCharacter.mainVelocity.y;
            }

            //force applied this frame
            m_platformCharacter.Impulse(m_impulse);
            // Cleared so each impulse is applied only once.
            m_impulse = new Vector3(0, 0, 0);
        }
    }

    /// <summary>
    /// Several calls within a frame add up.
    /// </summary>
    public void ApplyImpulse(Vector3 i)
    {
        m_impulse += i;
    }

    public void StartJump(float height)
    {
        m_impulse.y += height;
    }

    /// <summary>
    /// Sets the target and immediately sets the scaled speed, unless sliding without force.
    /// </summary>
    public void setSpeed(float speed, bool force = false)
    {
        m_targetSpeed = speed;
        if (force || !sliding)
            m_speed = speed * GetSpeedMultiplier();
    }

    public float XSpeed
    {
        get { return m_speed; }
    }

    public float TargetSpeed
    {
        get { return m_targetSpeed; }
    }

    #region  grab the powerup's modifiers and clear all temp local values
    /// <summary>
    /// Holds only until the next state change, when ResetModifiers restores the state's modifier
    /// and m_unsteadyMultiplier.
    /// </summary>
    public void SetSpeedModifiers(float attributeMod, float unstMod)
    {
        m_currentSpeedMod = attributeMod;
        m_currentUnstMod = unstMod;
    }

    private void ResetModifiers()
    {
        m_currentSpeedMod = m_currentState.m_speedModifier;
        m_currentUnstMod = m_unsteadyMultiplier;
        m_ignoreSpeedMultiplier = false;
    }
    #endregion

    #region powerups
    public void SetPowerupSpeedMultiplier(float n)
    {
        m_powerupMultiplier = n;
    }
    #endregion

    public bool IsDeceleratingOrStopped
    {
        get
        {
            // True while skidding or with speed effectively zero.
            return m_isDecelerating || Mathf.Abs(m_speed) < float.Epsilon;
        }
    }

    #region the meat
    /// <summary>
    /// Moves the speed toward the clamped, scaled target by accel * deltaTime * powerup, snapping
    /// when a step would overshoot. Example: target 10, speed 8, accel 20, dt 0.05 and powerup 1
    /// give a step of 1, so the speed becomes 9; with accel 60, the step of 3 exceeds the gap of 2,
    /// so it snaps to 10.
    /// </summary>
    private void UpdateSpeed(float accel)
    {
        float targetSpeed = m_targetSpeed;

        float velScale = 1;

        if (!m_ignoreSpeedMultiplier)
        {
            velScale = GetSpeedMultiplier();
        }

        targetSpeed = Mathf.Clamp(targetSpeed * velScale, -m_absMaxSpeed, m_absMaxSpeed);

        if (m_speed > targetSpeed + float.Epsilon || m_speed < targetSpeed - float.Epsilon)
        {
            float sign = Mathf.Sign(targetSpeed - m_speed);
            float speedChange = sign * accel * Time.deltaTime;

            if (Mathf.Abs(speedChange * m_powerupMultiplier) > Mathf.Abs(targetSpeed - m_speed))
            {
                m_speed = targetSpeed;
            }
            else
            {
                m_speed += speedChange * m_powerupMultiplier;
            }
        }

        // A speed near zero is snapped to 0, which also ends a skid.
        if (Mathf.Abs(m_speed) < float.Epsilon)
        {
            m_speed = 0;
            m_isDecelerating = false;
        }
    }
#endregion

    /// <summary>
    /// m_currentState must be set.
    /// </summary>
    private float GetTargetSpeed(Vector3 n)
    {
        if (n.x < -float.Epsilon)
        {
            return m_currentState.SlopeUpMax;
        }
        else if (n.x > float.Epsilon)
        {
            return m_currentState.SlopeDownMax;
        }
        return m_currentState.MaxSpeed;
    }

    //calculate the entire increase in speed via states and powerups.
    private float GetSpeedMultiplier()
    {
        // Additive example: speed mod 1.2 and powerup 1.5 give 1.7; unsteady mod 0.8 then gives
        // 1.5 forward, or 1.6 moving backward, where the halfway lerp 0.9 adds -0.1.
        float total = m_currentSpeedMod + (m_powerupMultiplier - 1);

        if (m_player.IsUnsteady)
        {
            if (m_targetSpeed < 0.0f && m_speed <= 0.0f)
            {
                total += Mathf.Lerp(m_currentUnstMod, 1.0f, 0.5f) - 1 ;
            }
            else
            {
                total += m_currentUnstMod - 1;
            }
        } 
        
        return total;
    }

    /// <summary>
    /// Changes the first matching state; the dictionary holds the same objects, so the acceleration
    /// change applies at once and the speed change at the next state change.
    /// </summary>
    public void ApplyMovementStateModifier( PlayerBehaviour behaviour, float modifier, float accelModifier )
    {
        foreach( MovementState state in m_states )
        {
            if( state.Name == behaviour )
            {
                state.m_speedModifier = modifier;
                state.m_accelerationModifier = accelModifier;
                break;
            }
        }
    }

    /// <summary>
    /// Has the same effect on this instance's states as ApplyMovementStateModifier.
    /// </summary>
    public void UpdateMovementStateModifier( VelocityHandler prefabVelHandler, PlayerBehaviour behaviour, float modifier, float accelModifier )
    {
        foreach( MovementState state in m_states )
        {
            if( state.Name == behaviour )
            {
                state.m_speedModifier = modifier;
                state.m_accelerationModifier = accelModifier;
                break;
            }
        }
    }
}
