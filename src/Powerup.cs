using UnityEngine;

/// <summary>
/// The power of a hat. A timed power fires when its controller accepts it (PowerupEvent returns
/// true), ends after m_duration, and then cools down for m_cooldownTime; the cooldown is kept in
/// the PowerupDataBank, so a hat put on again is still cooling down.
/// </summary>
public class Powerup : MonoBehaviour
{
    /// <summary>
    /// Tells the controller a power starts (start true) or ends; the answer says whether the
    /// power was used.
    /// </summary>
    public delegate bool PowerupEventHandler(PowerupType type, bool start, float value, float secondaryValue);

    public event PowerupEventHandler PowerupEvent;

    [SerializeField]
    PowerupType m_type;

    [SerializeField]
    PowerActiveMode m_activeMode;

    [SerializeField]
    float m_value = 1.0f;

    [SerializeField]
    float m_secondaryValue = 1.0f;

    [SerializeField]
    float m_duration;

    [SerializeField]
    float m_cooldownTime;

    [SerializeField]
    Material m_iconMaterial;

    [SerializeField]
    GameObject m_effectPrefab;

    ParticlePool m_effectPool;
    GameObject m_effect;

    public float Value
    {
        get { return m_value; }
    }

    public float SecondaryValue
    {
        get { return m_secondaryValue; }
    }

    public Material IconMaterial
    {
        get { return m_iconMaterial; }
    }

    public bool IsActive { get; set; }

    public bool IsCoolingDown { get; private set; }

    public bool CheckType(PowerupType type)
    {
        return m_type == type;
    }

    public bool CheckActiveMode(PowerActiveMode mode)
    {
        return m_activeMode == mode;
    }

    /// <summary>
    /// Called when the hat is put on; in the race the hat gets its effect and any cooldown left.
    /// </summary>
    public void Setup(bool ingame)
    {
        if (ingame)
        {
            m_effectPool = ParticlePool.AddPool(m_effectPrefab, 1);

            float cooldownLeft = PowerupDataBank.Instance.CooldownLeft(m_type);
            if (cooldownLeft > 0.0f)
            {
                IsCoolingDown = true;
                Invoke("EndCooldown", cooldownLeft);
            }
        }
    }

    public bool TriggerPower()
    {
        return TriggerPower(transform.position, transform.rotation, true);
    }

    /// <summary>
    /// Plays the effect at the given place, kept on the hat when attach is set. A timed power
    /// fires only when not cooling down; it ends m_duration after it was first fired, unless its
    /// controller cancels that. Returns whether the power was used.
    /// </summary>
    public bool TriggerPower(Vector3 effectPosition, Quaternion effectRotation, bool attach)
    {
        if (m_activeMode == PowerActiveMode.eTimed)
        {
            if (IsCoolingDown)
            {
                return false;
            }
            if (!IsActive)
            {
                CancelInvoke("Cooldown");
                Invoke("Cooldown", m_duration);
            }
            if (PowerupEvent == null || !PowerupEvent(m_type, true, m_value, m_secondaryValue))
            {
                return false;
            }
            IsActive = true;
        }

        if (m_effectPool != null)
        {
            m_effect = m_effectPool.Create(effectPosition, effectRotation);
            if (attach && m_effect != null)
            {
                m_effect.transform.parent = transform;
            }
        }
        return true;
    }

    /// <summary>
    /// Ends what an active power does; it stays active until it cools down.
    /// </summary>
    public void StopPower()
    {
        if (m_effect != null)
        {
            m_effect.SetActiveRecursively(false);
            m_effect = null;
        }
        if (IsActive && PowerupEvent != null)
        {
            PowerupEvent(m_type, false, m_value, m_secondaryValue);
        }
    }

    /// <summary>
    /// Ends an active power and starts its cooldown; does nothing to a power that is not active.
    /// </summary>
    public void Cooldown()
    {
        CancelInvoke("Cooldown");
        if (!IsActive)
        {
            return;
        }
        StopPower();
        IsActive = false;
        IsCoolingDown = true;
        PowerupDataBank.Instance.StartCooldown(m_type, m_cooldownTime);
        Invoke("EndCooldown", m_cooldownTime);
    }

    /// <summary>
    /// The HUD turned the hat's button off when it fired; it comes back with the power.
    /// </summary>
    void EndCooldown()
    {
        IsCoolingDown = false;
        StageStateMachine stage = StageStateMachine.Instance;
        if (stage != null && stage.HUD != null)
        {
            stage.HUD.GetComponent<MainHUD>().EnablePowerupButton(true);
        }
    }
}
