/*
 * Plays announcer audio through the AudioSource on a child named "SndSrc". Intro, winning and
 * losing lines are picked at random from lists of resource names. They are loaded from Resources
 * on demand and unloaded by a delayed Invoke once the clip's length has passed. Impact and filler
 * clips come from preassigned arrays. Each time a clip plays, the next filler time is pushed back
 * by a random delay, and Update plays a filler clip once that time has passed, so filler only
 * fills silences longer than the delay.
 */
using System;
using UnityEngine;

[Serializable]
public class Commentary : MonoBehaviour
{
	#region File-Scope: Serialized Field
    /// <summary>
    /// Prefix joined to each resource name before Resources.Load.
    /// </summary>
    [SerializeField] private string m_soundResPath;
	/// <summary>
	/// x and y are the minimum and maximum seconds between a line and the next filler line.
	/// </summary>
	[SerializeField] private Vector2 m_randCommentaryRange;
	
	[SerializeField] private string[] m_intro;
    private AudioClip m_introComment = null;

	[SerializeField] private string[] m_winning;
    private AudioClip m_winningComment = null;

	[SerializeField] private string[] m_losing;
    private AudioClip m_losingComment = null;

	[SerializeField] private AudioClip[] m_impactSound;

	[SerializeField] private AudioClip[] m_commentary;
	#endregion
	
	private AudioSource m_source;
	/// <summary>
	/// Starts at zero, so the first Update plays a filler line unless another call sets a later
	/// time first.
	/// </summary>
	private float       m_nextCommentaryTime = 0.0f;
	
    private void Awake()
    {
		m_source = transform.FindChild("SndSrc").audio;
    }
	
	private void Update()
	{
		if(Time.time > m_nextCommentaryTime)
		{
			MiscComment();
		}
	}
	
	private void OnDestroy()
	{
		// Playback and pending unload invokes are stopped before the loaded clips are released.
		m_source.Stop();
		CancelInvoke();
		
		UnloadIntro();
		UnloadWin();
		UnloadLose();
	}

    public void Intro()
    {
        if(m_introComment == null)
		{
			m_introComment = LoadSound(m_intro);
		}
		if(m_introComment == null)
		{
			return;
		}
		
		// Stopping first cuts off any line still playing, so lines never overlap.
		m_source.Stop();
		m_source.PlayOneShot(m_introComment);
		m_nextCommentaryTime = NextCommentaryTime;
        
		// The loaded clip is unloaded when it finishes, so the next call picks a new random line;
		// an unload still waiting from an earlier call would cut this one short, so it is dropped.
		CancelInvoke("UnloadIntro");
		Invoke("UnloadIntro", m_introComment.length);
    }

    public void Winning()
    {
        if(m_winningComment == null)
		{
			m_winningComment = LoadSound(m_winning);
		}
		if(m_winningComment == null)
		{
			return;
		}
		
		m_source.Stop();
		m_source.PlayOneShot(m_winningComment);
		m_nextCommentaryTime = NextCommentaryTime;
        
		CancelInvoke("UnloadWin");
		Invoke("UnloadWin", m_winningComment.length);
	}

    public void Losing()
    {
		if(m_losingComment == null)
		{
			m_losingComment = LoadSound(m_losing);
		}
		if(m_losingComment == null)
		{
			return;
		}
		
		m_source.Stop();
		m_source.PlayOneShot(m_losingComment);
		m_nextCommentaryTime = NextCommentaryTime;
        
		CancelInvoke("UnloadLose");
		Invoke("UnloadLose", m_losingComment.length);
    }

    public void Impact()
    {
		if(m_impactSound.Length > 0)
		{
			m_source.Stop();
			// The integer Random.Range excludes its maximum, so any index from 0 to Length-1 can
			// be picked.
			m_source.PlayOneShot(m_impactSound[UnityEngine.Random.Range(0, m_impactSound.Length)]);
		}
		
		// The time is rescheduled even with an empty array, so an empty impact list still delays
		// filler.
		m_nextCommentaryTime = NextCommentaryTime;
    }
	
	public void MiscComment()
	{
		if(m_commentary.Length > 0)
		{
			m_source.Stop();
			m_source.PlayOneShot(m_commentary[UnityEngine.Random.Range(0, m_commentary.Length)]);
		}
		
		m_nextCommentaryTime = NextCommentaryTime;
    }
    
    public void SetEnabled(bool enable)
    {
        if(enable)
        {
            // Re-arms the timer, because a deadline that passed while disabled would otherwise
            // trigger a filler line at once.
            m_nextCommentaryTime = NextCommentaryTime;
        }
        
        gameObject.SetActiveRecursively(enable);
    }
	
	private AudioClip LoadSound(string[] resList)
	{
		if(resList.Length > 0)
		{
			return Resources.Load(m_soundResPath + resList[
				UnityEngine.Random.Range(0, resList.Length)]) as AudioClip;
		}
		return null;
	}

	private void UnloadIntro()
	{
		if(m_introComment != null)
		{
			Resources.UnloadAsset(m_introComment);
			m_introComment = null;
		}
	}

	private void UnloadWin()
	{
		if(m_winningComment != null)
		{
			Resources.UnloadAsset(m_winningComment);
			m_winningComment = null;
		}
	}

	private void UnloadLose()
	{
		if(m_losingComment != null)
		{
			Resources.UnloadAsset(m_losingComment);
			m_losingComment = null;
		}
	}

	private float NextCommentaryTime
	{
		// The float Random.Range includes both ends: a range of (5, 12) schedules the next filler
		// 5 to 12 seconds from now.
		get { return Time.time + UnityEngine.Random.Range(m_randCommentaryRange.x, m_randCommentaryRange.y); }
	}
}
