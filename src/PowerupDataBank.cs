using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Remembers, for each power, how long its cooldown still runs, across level loads and, saved
/// with the game, across sessions; game time counts, so a cooldown runs only while the game does.
/// </summary>
public class PowerupDataBank : MonoBehaviour, ISerializable
{
    static PowerupDataBank s_instance;
    static string s_key = "Powerups.";

    // Time.time at which each power's cooldown ends.
    Dictionary<PowerupType, float> m_cooldownEnds = new Dictionary<PowerupType, float>();

    public static PowerupDataBank Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject bank = new GameObject("PowerupDataBank");
                DontDestroyOnLoad(bank);
                s_instance = bank.AddComponent<PowerupDataBank>();
            }
            return s_instance;
        }
    }

    public float CooldownLeft(PowerupType type)
    {
        float end;
        return m_cooldownEnds.TryGetValue(type, out end) ? Mathf.Max(0.0f, end - Time.time) : 0.0f;
    }

    public void StartCooldown(PowerupType type, float time)
    {
        m_cooldownEnds[type] = Time.time + time;
    }

    public void Serialize(string rootKey)
    {
        foreach (PowerupType type in System.Enum.GetValues(typeof(PowerupType)))
        {
            PlayerPrefs.SetFloat(rootKey + s_key + type, CooldownLeft(type));
        }
    }

    public void Deserialize(string rootKey)
    {
        foreach (PowerupType type in System.Enum.GetValues(typeof(PowerupType)))
        {
            StartCooldown(type, PlayerPrefs.GetFloat(rootKey + s_key + type, 0.0f));
        }
    }
}
