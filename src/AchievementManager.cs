/*
 * Tracks per-player progress counters for a list of achievements set in the inspector, and stores
 * them in PlayerPrefs. Awake indexes the list by id. Callers then raise progress either by a delta
 * (UpdateProgress) or to an absolute value (SetProgress). Any real change sets a dirty flag, so
 * the next Update saves every achievement once, and several changes in one frame cost a single
 * save. On completion the manager fires OnAchievementCompleted and dispatches an application-wide
 * awarded event carrying the id. Instance is whichever manager ran Awake last, and it survives
 * scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Achievement : ISerializable
{
	/// <summary>
	/// The manager's dictionary is keyed by this id, and it is part of the PlayerPrefs key; when
	/// two list entries share an id, only the later one is reachable.
	/// </summary>
	public string		id			= null;
	/// <summary>
	/// Progress target: the counter is clamped to it, and reaching it counts as completion.
	/// </summary>
	public int			maxValue	= 0;
	public int			points		= 0;
	
	//	Per-Player
	internal int		valueForPlayer	= 0;
	
	/// <summary>
	/// Plain pass-through to valueForPlayer; setting it skips the clamping and the completion
	/// status that Updateprogress applies.
	/// </summary>
	public int			currentValue	{ get { return valueForPlayer; } 
										  set { valueForPlayer = value; } }
	
	public enum	UpdateStatus {None, Updated, Completed}
	/// Update achievement status
	/// Return UpdateStatus: Updated - update success, Complete - completed, None - no updates 
	public UpdateStatus Updateprogress(int progress)
	{
		// The delta is added only while below the target, and any overshoot is clamped. With
		// maxValue 10 and current 8, a progress of 5 gives 13, so 10 is stored and Completed is
		// returned; any later call returns None and changes nothing.
		int current = currentValue;
		
		if(current < maxValue)
		{
			current = current + progress;
			if(current >= maxValue)
			{
				currentValue = maxValue;
				return UpdateStatus.Completed;
			}
			else
			{
				currentValue = current;
				return UpdateStatus.Updated;
			}
		}
		else
		{
			return UpdateStatus.None;
		}
	}
	
	public float Percent
	{
		get
		{
			int current = currentValue;
			// With 3 of 8 this gives 37.5; the >= test comes first, so a zero maxValue with a
			// non-negative value reads as 100.
			return current >= maxValue ? 100.0f : (100.0f * current / maxValue);	
		}
	}
	
	public bool				isLoaded			{ get { return true; } }
	
	public bool				isCompleted			{ get { return (currentValue >= maxValue); } }
	
	public void Serialize(string rootKey)
	{		
		// The key is rootKey + id + "value"; the manager passes "Achievements.", so an id of
		// "win10" is stored under "Achievements.win10value".
		rootKey += id;
		PlayerPrefs.SetInt(rootKey + "value", valueForPlayer);
	}
	
	public void Deserialize(string rootKey)
	{
		rootKey += id;
		// The in-memory value is the fallback, so a missing key leaves progress as it was.
		valueForPlayer = PlayerPrefs.GetInt(rootKey + "value", valueForPlayer);
	}
}

public class AchievementManager : MonoBehaviour, ISerializable
{
	public event Action<Achievement> OnAchievementCompleted;

	#region File-Scope: Serialized Fields
	[SerializeField] private List<Achievement> 	m_achievementList;
    #endregion

	#region File-Scope: Private Fields
	
	private Dictionary<string, Achievement> m_achievements;
	/// <summary>
	/// Dirty flag that defers saving to Update, so a burst of progress calls writes PlayerPrefs
	/// only once.
	/// </summary>
	private bool m_shouldSave = false;
	#endregion
	
	public List<Achievement>	Achievements { get { return m_achievementList; }}
	
	public static AchievementManager Instance { get { return s_instance; } }

	#region File-Scope: MonoBehaviour Methods
	public void Awake()
	{
		// Reassigned on every Awake, so a second manager replaces the first as Instance.
		s_instance = this;
		
        DontDestroyOnLoad(gameObject);
        
		m_shouldSave = false;

        // populate dictionary		
		m_achievements = new Dictionary<string, Achievement>();

        foreach(Achievement ach in m_achievementList)
        {
            m_achievements[ach.id] = ach;
        }
	}
	
	public void OnDestroy()
	{
	}
	
	public void Update()
	{
		if(m_shouldSave)
		{
			// Saves every achievement, not only the changed ones, under the "Achievements." prefix
			// built by Serialize.
			Serialize("");
			m_shouldSave = false;
		}
	}
	#endregion

	public void SetProgress(string achId, int progress)
	{
		// Converts an absolute value into a delta: with current 4 and progress 7, UpdateProgress
		// gets 3; a value at or below current is ignored, so this never lowers progress.
		if(m_achievements.ContainsKey(achId))
		{
			int current = m_achievements[achId].currentValue;
			if(progress > current)
			{
				UpdateProgress(achId, progress - current);
			}
		}
	}

	public void UpdateProgress(string achId, int progress)
	{
		Achievement ach = null;
		 		
		m_achievements.TryGetValue(achId, out ach);
		// unregistered achievement
		if(ach == null)
		{
			return;
		}

		// None means the achievement was already complete, so nothing is marked for saving.
		Achievement.UpdateStatus updateStatus = ach.Updateprogress(progress);

	    if (updateStatus != Achievement.UpdateStatus.None)
	    {
	        m_shouldSave = true;
	    }
		
		if(updateStatus == Achievement.UpdateStatus.Completed)
		{
            if(OnAchievementCompleted != null)
            {
                OnAchievementCompleted(ach);
            }

            // Flat key/value pair list: the key name followed by the achievement id.
            List<string> payload = new List<string>();
            payload.Add ("AchievementId");
            payload.Add (achId);

            ApplicationEventManager.Instance.DispatchEvent(
                new AppEvent(AppEvent.Type.Meta_AchievementAwarded, payload));
		}
	}
	
	public void ReportAchievements()
	{
	}

    public void EraseAchievements()
    {
		foreach(Achievement ach in m_achievements.Values)
		{
			if(ach.currentValue != 0)
			{
				ach.currentValue = 0;
			}
		}
		
		// A save is flagged even when every value was already zero.
		m_shouldSave = true;
    }
	
	#region `File-Scope: ISerializable Methods
	public void Serialize(string rootKey)
	{
		foreach(Achievement ach in m_achievements.Values)
		{
			ach.Serialize(rootKey + "Achievements.");
		}
	}
	
	public void Deserialize(string rootKey)
	{
		foreach(Achievement ach in m_achievements.Values)
		{
			ach.Deserialize(rootKey + "Achievements.");
		}
	}
	#endregion
	
	public string DebugAchievementList
	{
		get
		{
			string retVal = "Achievement Progress\n";
			foreach(Achievement ach in m_achievements.Values)
			{
				// One line per achievement, in dictionary order.
				retVal += string.Format("{0}: {1}/{2}\t\t\t{3}%\n", 
					    ach.id, ach.currentValue, ach.maxValue, ach.Percent);
			}
			return retVal;	
		}
	}

	#region File-Scope: Static Fields
	private static	AchievementManager	s_instance = null;
	#endregion
}
