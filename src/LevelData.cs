 /*
  * Holds one level's settings, player progress and lazily loaded audio and icon assets. Each asset
  * getter loads its clip or texture from Resources on first use and caches it, and UnloadResources
  * releases whatever has been cached. Progress is written to PlayerPrefs under keys built from a
  * caller's root key, s_key and m_name, so m_name must be set before Serialize or Deserialize
  * runs. Deserialize reads back only the keys that exist and then calls GetNumStars, which works
  * out stars from the best time and m_targetTimes when none are stored.
  */
 using System;
using UnityEngine;


[Serializable]
public class LevelData : ISerializable{
    // Serialization
    static string s_key = "LevelData.";


    // Plain data
    public string m_name;
    public string m_localisedName;
    public int m_goldRewardHardC = 1;
    public int m_silverReward = 1000;
    public int m_bronzeReward = 250;
    public ERoundType m_type;
    public string m_filePath;
    public bool m_isLocked;
    public bool m_isPlayed;
    public float m_lastTime;
    public int m_numTimesPlayed;
    /// <summary>
    /// Zero means no time has been recorded yet; OnTimeSet and the trophy checks both rely on that.
    /// </summary>
    float m_bestTime; 
    
    public int m_numStars = -1; // -1 = unplayed, 0 = completed but no reward, 1,2,3 = good
    
    /// <summary>
    /// Identify the character, hat and outfit used for the best time, or 0 when none was given.
    /// </summary>
    int m_bestTimeCharacterID;
    int m_bestTimeHatID;
    int m_bestTimeOutfitID;
   
    
    /// <summary>
    /// AUDIO is loaded on first access if the file path is set
    /// </summary>
    public string m_musicLoopPath;
    /// <summary>
    /// Cache for m_musicLoop; stays null until that getter first loads it.
    /// </summary>
    AudioClip m_musicLoopSfx;

    public string m_resultsPath;
    AudioClip m_resultsLoopSfx;
    
    public string m_outroJinglePath;
    AudioClip m_outroJingleSfx;

    public string m_outroFailJinglePath;
    AudioClip m_outroFailJingleSfx;

    public string m_ambienceLoopPath;
    AudioClip m_ambienceLoopSfx; 

    public string m_wipeoutLoopPath;
    AudioClip m_wipeoutLoopSfx;

    [HideInInspector]
    public int m_numAttempts;
    
    /// <summary>
    /// Written only through m_stylePoints, which clamps it.
    /// </summary>
    int _stylePoints;

    public string IconPath;
    Texture2D m_icon;
    public float BestTime { get { return m_bestTime; } }

    /// <summary>
    /// Ignores times that are zero or negative, then keeps a new time only if no best exists yet or
    /// it is strictly faster. For example, with a best of 42.5, a time of 40.1 replaces it, while
    /// 42.5 or 45 leaves the time and the stored IDs unchanged.
    /// </summary>
    public void OnTimeSet(float time, CharacterSelectionData character, ItemDataBank.ShopItem hat)
    {
        if (time > float.Epsilon)
            if (m_bestTime == 0 || time < m_bestTime)
            {
                m_bestTime = time;
                m_bestTimeCharacterID = (character != null) ? character.m_uniqueID : 0;
                m_bestTimeHatID = (hat != null) ? hat.m_uniqueID : 0;
                m_bestTimeOutfitID = (character != null && character.CurrentOutfit != null) ? character.CurrentOutfit.m_uniqueID : 0;
            }
    }

    public int BestTimeCharacterID { get { return m_bestTimeCharacterID; } }
    public int BestTimeHatID { get { return m_bestTimeHatID; } }
    public int BestTimeOutfitID { get { return m_bestTimeOutfitID; } }
    [Serializable]
    public class TargetTimes
    {
        public float m_bronze;
        public float m_silver;
        public float m_gold;
    }

    // Runtime Data
    public TargetTimes m_targetTimes;
    public int m_goldReward;
    public string m_leaderboardId;
    
    public string DisplayName
    {
        get
        {
			
            return Language.Get(m_localisedName);
        }
    }

    /// <summary>
    /// Audio Support
    /// </summary>
    public AudioClip m_musicLoop
    {
        get
        {
            // The Unity bool check treats a null or destroyed clip as missing. If the load fails
            // or the asset is not an AudioClip, the cast gives null, so the field stays empty and
            // the load is tried again on the next access.
            if (!m_musicLoopSfx && m_musicLoopPath != null && m_musicLoopPath != string.Empty)
                m_musicLoopSfx = Resources.Load(m_musicLoopPath) as AudioClip;

            return m_musicLoopSfx;
        }
    }

    public AudioClip m_resultsLoop
    {
        get
        {
            if (!m_resultsLoopSfx && m_resultsPath != null && m_resultsPath != string.Empty)
                m_resultsLoopSfx = Resources.Load(m_resultsPath) as AudioClip;

            return m_resultsLoopSfx;
        }
    }

    public AudioClip m_outroJingle
    {
        get
        {
            if (!m_outroJingleSfx && m_outroJinglePath != null && m_outroJinglePath != string.Empty)
                m_outroJingleSfx = Resources.Load(m_outroJinglePath) as AudioClip;

            return m_outroJingleSfx;
        }
    }

    public AudioClip m_outroFailJingle
    {
        get
        {
            if (!m_outroFailJingleSfx && m_outroFailJinglePath != null && m_outroFailJinglePath != string.Empty)
                m_outroFailJingleSfx = Resources.Load(m_outroFailJinglePath) as AudioClip;

            return m_outroFailJingleSfx;
        }
    }

    public AudioClip m_ambienceLoop
    {
        get
        {
            if (!m_ambienceLoopSfx && m_ambienceLoopPath != null && m_ambienceLoopPath != string.Empty)
                m_ambienceLoopSfx = Resources.Load(m_ambienceLoopPath) as AudioClip;

            return m_ambienceLoopSfx;
        }
    }

    public AudioClip m_wipeoutLoop
    {
        get
        {
            if (!m_wipeoutLoopSfx && m_wipeoutLoopPath != null && m_wipeoutLoopPath != string.Empty)
                m_wipeoutLoopSfx = Resources.Load(m_wipeoutLoopPath) as AudioClip;

            return m_wipeoutLoopSfx;
        }
    }

    public int m_stylePoints
    {
        get { return _stylePoints; }
        // Keeps the value between 0 and 9999: setting 12000 stores 9999 and setting -5 stores 0.
        set { _stylePoints = Mathf.Clamp(value, 0, 9999); }
    }

    public Texture2D Icon
    {
        get
        {
            if (m_icon == null && IconPath != null && IconPath != string.Empty)
                m_icon = Resources.Load(IconPath) as Texture2D;

            return m_icon;
        }
    }

    /// <summary>
    /// Releases only assets that were actually loaded. The cached fields are not set back to null
    /// here.
    /// </summary>
    public void UnloadResources()
    {
        if (m_icon)
            Resources.UnloadAsset(m_icon);

        if (m_wipeoutLoopSfx)
            Resources.UnloadAsset(m_wipeoutLoopSfx);

        if (m_ambienceLoopSfx)
            Resources.UnloadAsset(m_ambienceLoopSfx);

        if (m_outroJingleSfx)
            Resources.UnloadAsset(m_outroJingleSfx);
        if (m_outroFailJingleSfx)
            Resources.UnloadAsset(m_outroFailJingleSfx);

        if (m_resultsLoopSfx)
            Resources.UnloadAsset(m_resultsLoopSfx);

        if (m_musicLoopSfx)
            Resources.UnloadAsset(m_musicLoopSfx);
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this reads as (a time exists and is at or under
    /// the gold target) or stars == 3. With a best time of 30 and a gold target of 32 it returns
    /// true whatever the stored star count is.
    /// </summary>
    public bool HasGoldTrophy { get { return BestTime != 0 && BestTime <= m_targetTimes.m_gold || m_numStars == 3; } }
    public bool HasSilverTrophy { get { return BestTime != 0 && BestTime <= m_targetTimes.m_silver || m_numStars == 2; } }
    public bool HasBronzeTrophy { get { return BestTime != 0 && BestTime <= m_targetTimes.m_bronze || m_numStars == 1; } }
    /// <summary>
    /// True if any one of the three tiers is met.
    /// </summary>
    public bool HasTrophies { get { return HasBronzeTrophy || HasSilverTrophy || HasGoldTrophy; } }
    
    /// <summary>
    /// With a root key "Save." and name "Beach", the base key is "Save.LevelData.Beach". That key
    /// holds the name and marks the level as saved for Deserialize. Booleans are stored as 0 or 1
    /// ints.
    /// </summary>
    public void Serialize(string rootKey)
    {   
        // Player prefs support only
        rootKey = rootKey + s_key + m_name;

        PlayerPrefs.SetString(rootKey, m_name);
        PlayerPrefs.SetInt(rootKey + "locked", Convert.ToInt32(m_isLocked));
        PlayerPrefs.SetInt(rootKey + "played", Convert.ToInt32(m_isPlayed));
        PlayerPrefs.SetFloat(rootKey + "bestTime", m_bestTime);
        PlayerPrefs.SetInt(rootKey + "timesPlayed", m_numTimesPlayed);

        PlayerPrefs.SetInt(rootKey + "numStars", m_numStars);

        PlayerPrefs.SetInt(rootKey + "bestTimeCharacter", m_bestTimeCharacterID);
        PlayerPrefs.SetInt(rootKey + "bestTimeHat", m_bestTimeHatID);
        PlayerPrefs.SetInt(rootKey + "bestTimeOutfit", m_bestTimeOutfitID);
    }

    public void Deserialize(string rootKey)
    {
        // Player prefs support
        rootKey = rootKey + s_key + m_name;
        
        // If nothing was ever saved for this level, all fields keep their current in-memory
        // values.
        if (!PlayerPrefs.HasKey(rootKey))
        {
            return;
        }
                        
        string key = rootKey + "locked";
        // Each field is overwritten only if its own key exists, so data saved without a key leaves
        // that field as it was.
        if (PlayerPrefs.HasKey(key))
            m_isLocked = Convert.ToBoolean(PlayerPrefs.GetInt(key));
        
        key = rootKey + "played";
        if (PlayerPrefs.HasKey(key))
            m_isPlayed = Convert.ToBoolean(PlayerPrefs.GetInt(key));
        
        key = rootKey + "bestTime";
        if (PlayerPrefs.HasKey(key)) 
           m_bestTime = PlayerPrefs.GetFloat(key);
        
        key = rootKey + "timesPlayed";
        if (PlayerPrefs.HasKey(key)) 
            m_numTimesPlayed = PlayerPrefs.GetInt(key);

        key = rootKey + "numStars";
        if (PlayerPrefs.HasKey(key)) 
            m_numStars = PlayerPrefs.GetInt(key);

        key = rootKey + "bestTimeCharacter";
        if (PlayerPrefs.HasKey(key))
            m_bestTimeCharacterID = PlayerPrefs.GetInt(key);

        key = rootKey + "bestTimeHat";
        if (PlayerPrefs.HasKey(key))
            m_bestTimeHatID = PlayerPrefs.GetInt(key);

        key = rootKey + "bestTimeOutfit";
        if (PlayerPrefs.HasKey(key))
            m_bestTimeOutfitID = PlayerPrefs.GetInt(key);

        // Called for its side effect: it fills in m_numStars from the trophy checks only when the
        // loaded value is still -1.
        GetNumStars();
    }

    /// <summary>
    /// Resets the in-memory state only. PlayerPrefs still holds the old values until Serialize is
    /// called again.
    /// </summary>
    public void EraseAllData()
    {
        m_isLocked = true;
        m_isPlayed = false;
        m_bestTime = 0f;
        m_numTimesPlayed = 0;
        m_bestTimeCharacterID = 0;
        m_bestTimeHatID = 0;
        m_bestTimeOutfitID = 0;
        m_numStars = -1;
    }

    /// <summary>
    /// Once set, the value is kept and never recalculated, because only -1 starts the calculation.
    /// For example, a best time of 55 with bronze at 60 and silver at 50 gives 1 star, and a level
    /// with no qualifying time gets 0.
    /// </summary>
    public int GetNumStars()
    {
        if (m_numStars == -1)
        {
            // Stars not already calculated, step through the times again
            m_numStars = 0;
            if (HasGoldTrophy)
            {
                m_numStars = 3;
            }
            else if (HasSilverTrophy)
            {
                
                m_numStars = 2;
            }
            else if (HasBronzeTrophy)
            {
               
                m_numStars = 1;
            }
        }

        return m_numStars;
    }


    /// <summary>
    /// Overwrites the stored star count without comparing it to the old one. It then dispatches an
    /// app event whose parameters are the level name, "StarsEarned" and the count.
    /// </summary>
    public void RewardStars(int numStars)
    {

        m_numStars = numStars;
        // post the current level number of stars
        System.Collections.Generic.List<string> paramList = new System.Collections.Generic.List<string>();
        paramList.Add(m_name);
        paramList.Add("StarsEarned");
        paramList.Add(numStars.ToString());
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_New_Start_Earned, paramList));
    }
}
