/*
 * Records the player's run and plays it back. While not playing, LateUpdate samples tracked
 * transforms, player mood, ragdoll and ghost flags into a ReplaySystem at most 30 times a second.
 * StartReplay trims the buffer to the last hit time, or to minimumReplayDuration before now, and
 * sets Playing. The next LateUpdate disables the player's movement components and snapshots the
 * tracked objects. Each frame then advances mPlayTime by PlaySpeed, fires recorded events and
 * applies the recorded frame, while FixedUpdate applies the frame ahead. Passing the end calls
 * EndReplay, which re-enables components and trims newer frames so recording resumes from there.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class Replay : MonoBehaviour
{
    public GameObject   uiPage;
    public CharacterMoodData playerMood;
    public GameObject   hatObject;
	
    /// <summary>
    /// Static, so playback is global; the setter raises OnReplayPlaying only when the value
    /// changes.
    /// </summary>
    private static bool m_playing;

    private const float RECORDS_PER_SECOND = 30f;

    /// <summary>
    /// Static list copied into each instance's Track in Awake, so obstacles registered before a
    /// Replay exists are still tracked.
    /// </summary>
    [SerializeField]
    private static List<Transform> Registered = new List<Transform>();

    [SerializeField]
    private List<Transform> Track;
    
    [SerializeField]
    private GUIStyle ReplayLabelStyle;
    
    public static event System.Action<bool> OnReplayPlaying;
    
    public static bool Playing
    {
        get
        {
            return m_playing;
        }

        set
        {
            if (value != m_playing)
            {
                m_playing = value;

                if (OnReplayPlaying != null)
                {
                    OnReplayPlaying(m_playing);
                }
            }
        }
    }
	public static bool RagdollingInReplay { get; private set; }
    public float Position
    {
        get 
        { 
            // While playing, this is the playback time; otherwise it is the full recorded length,
            // which is the live end.
            if(Playing)
            {
                return mPlayTime;
            }
            
            return mReplaySystem.LengthInSeconds();
        }

        set 
        {
            mPlayTime = value;
        }
    }
    public float PositionFraction
    {
        get 
        { 
            // For example, position 1.5 of a 3-second recording gives 0.5.
            return Position/mReplaySystem.LengthInSeconds();
        }
    }

    public float ReplayLength
    {
        get { return mReplaySystem.LengthInSeconds(); }
    }


    [HideInInspector]
    public float PlaySpeed = 1f;

    /// <summary>
    /// Time of the last recorded frame. recordingTime is a clock built by adding up deltaTime.
    /// </summary>
    private float lastRecordTime;
    private float recordingTime;
    public ReplaySystem mReplaySystem;
    private bool mWasPlaying;
    private float mPlayTime;
    
    /*** Replay Parameters ***/

    // Amount of time before a hit that will be recorded into the replay
    public float timeToRecordBeforeHit = 1f;
    
    // Amount of time to record if there are no hits in the replay
    public float timeToRecordBeforeNoHitFailure = 4f;

    // Minumum replay duration, whether or not hits are included
    // timeToRecordBeforeHit is subtracted from this duration.
    public float minimumReplayDuration =  2f;
    
    

    /*** End Replay Parameters ***/

    private float mLastHitTime = -1f;
    /// <summary>
    /// mLastHitTime (-1 means no hit) becomes the start of the next replay. A hit sets it to
    /// timeToRecordBeforeHit before now.
    /// </summary>
    public void RegisterHit() 
    { 
        RegisterRecordingStartTime(timeToRecordBeforeHit);
    }

    public void RegisterWipeout()
    {
        // clear the replay system within a sane amount of playback time
        // otherwise, just snap up to the sane time.
        if (!Playing)
        {
            // With no hit, the replay starts timeToRecordBeforeNoHitFailure before now, clamped at
            // 0.
            if (mLastHitTime < 0)
                mLastHitTime = Mathf.Max(0f, mReplaySystem.CurrentTimeInSeconds() - timeToRecordBeforeNoHitFailure);

            // The start is then pulled back to at least minimumReplayDuration before now. For
            // example, with now 10 and a hit start at 9, sanetime is 8 and the start becomes 8.
            float sanetime = Mathf.Max(0f, mReplaySystem.CurrentTimeInSeconds() - (minimumReplayDuration));

            if (mLastHitTime > sanetime)
                mLastHitTime = sanetime;
        }
    }

    private void RegisterRecordingStartTime(float timeBefore )
    {
        if (!Playing)
        {
            // For example, now 5 with timeBefore 1 gives 4.
            float newTime = mReplaySystem.CurrentTimeInSeconds() - timeBefore;
            // Don't let the user go into negative time
            newTime = Mathf.Max(0, newTime);

            // Keeps the latest start, so a later hit moves the replay forward.
            if (mLastHitTime < 0f || newTime > mLastHitTime)
            {
                mLastHitTime = newTime;
            }
        }
    }

    public static void RegisterObstacleTransform(Transform t)
    {
        Registered.Add(t);
        
        // Clear the replay buffer and add any registered transforms
        Replay r = GameObject.FindObjectOfType(typeof(Replay)) as Replay;
        // Only the first Replay found is updated. Its buffer is cleared whenever the tracked set
        // changes.
        if (r)
        {
            r.mReplaySystem.Clear();
            r.Track.Add(t);
        }
    }
    
    public static void UnregisterObstacleTransform(Transform t)
    {
        Registered.Remove(t);
        
        // Clear the replay buffer and add any registered transforms
        Replay r = GameObject.FindObjectOfType(typeof(Replay)) as Replay;
        if (r && r.mReplaySystem != null)
        {
            r.mReplaySystem.Clear();
            r.Track.Remove(t);
        }
    }

    public void RegisterTransform(Transform t)
    {
        // The buffer is cleared whenever the tracked set changes.
        mReplaySystem.Clear();
        Track.Add(t);
    }

    public void RegisterSoundPlay(AudioClip sound)
    {
        mReplaySystem.RegisterSoundEvent(sound);
    }

	public void RegisterEvent( GameObject target, string msg, ReplaySystem.MiscEvent data)
	{
		mReplaySystem.RegisterEvent(target, msg, data, 0f);
	}

    public void Reset()
    {
        Playing = false;
        mPlayTime = 0f;
    }

    void Awake()
    {
        // Creates the buffer and adds every transform registered so far.
        mReplaySystem = new ReplaySystem();
        Track.AddRange(Registered);
    }

    void Start()
    {
        Playing = false;
        RagdollingInReplay = false;
    }

    void OnDestroy()
    {
        // If destroyed during playback, this re-activates the tracked objects.
        if (mWasPlaying)
        {
            foreach(Transform t in Track)
            {
                if (t) 
					ActivateComponents(t, true);
            }
        }
    }

    /// <summary>
    /// Plays from the saved bytes in GameManager.LoadReplayData instead of the live buffer. It
    /// returns the result of ReplaySystem.Load.
    /// </summary>
    public bool StartReplayLoad()
    {
        Position = 0f;
        PlaySpeed = 1f;
        GetComponent<RagdollBlend>().Ragdoll(false, 999f);
        Playing = true;
        if (uiPage)
        {
            GameObject g = Instantiate(uiPage) as GameObject;
            g.transform.parent = transform;
        }

        MemoryStream loadStream = new MemoryStream(GameManager.Instance.LoadReplayData); 
        bool result = ReplaySystem.Load(loadStream, mReplaySystem);
        loadStream.Close();

        return result;
    }

    public bool StartReplay()
    {
        /*** TIME MODIFIERS GO HERE ***/

        if (mLastHitTime >= 0)
        {
            // Frames before the chosen start are dropped.
            mReplaySystem.ClearOlderThan(mLastHitTime);
        } 
        else 
        {
            mReplaySystem.ClearOlderThan(mReplaySystem.CurrentTimeInSeconds() - minimumReplayDuration);
        }
        
        mReplaySystem.ClearOlderRagdoll();
        // The hit time is used up by this replay, so the next wipeout starts from no hit.
        mLastHitTime = -1f;

        /*** END TIME MODIFIERS ***/

        Position = 0f;
        PlaySpeed = 1f;
        // Turns the ragdoll off before playback starts.
        GetComponent<RagdollBlend>().Ragdoll(false, 999f);
        Playing = true;
        if (uiPage)
        {
            GameObject g = Instantiate(uiPage) as GameObject;
            g.transform.parent = transform;
        }
        return true;
    }

    /// <summary>
    /// Restores components only if LateUpdate actually started playback. With trim, frames after
    /// mPlayTime are dropped and both record clocks move to mPlayTime, so recording continues from
    /// there.
    /// </summary>
    public void EndReplay(bool trim = false )
    {
        if (mWasPlaying)
        {
            GetComponent<VelocityHandler>().enabled = true;
            GetComponent<PlatformCharacter>().enabled = true;
            GetComponent<RagdollBlend>().enabled = true;
            foreach(Transform t in Track)
            {
				ActivateComponents(t, true);
            }
            
            // Set the state here so that we can match the next frame
            ReplaySystem.MiscFrameData miscData;
            mReplaySystem.SetAtTime(mPlayTime, out miscData, true, false);
            
            if (trim) 
            {
                lastRecordTime = mReplaySystem.ClearNewerThan(mPlayTime);
                recordingTime = mPlayTime;
            }

            m_restoreState.Clear();
        }
        Playing = mWasPlaying = false;
    }

	/// <summary>
	/// Per-transform snapshot taken when playback starts.
	/// </summary>
	private class RestoreState{
		public bool isKinematic;
		public bool isSleeping;
		public bool isAnimationEnabled;
	}
	private Dictionary<Transform,RestoreState> m_restoreState = new Dictionary<Transform, RestoreState>();
    void FixedUpdate()
    { 
        // Runs only after LateUpdate has begun playback.
        if (Playing && mWasPlaying) 
        {
            // Here, we're making sure that we match the next frame that 
            // we're going to be Updating into.
            ReplaySystem.MiscFrameData miscData;
            // Applies the frame at the time the next LateUpdate will advance to. For example,
            // mPlayTime 2, speed 1 and deltaTime 0.02 give 2.02.
            mReplaySystem.SetAtTime(mPlayTime + PlaySpeed*Time.deltaTime, out miscData, false, true);
            GetComponent<RagdollBlend>().FixedUpdateFromReplay();
        }
    }

    void LateUpdate ()
    {
        if (Playing)
        {
            // On the first playing frame, the player's movement components are disabled and
            // tracked objects are snapshotted.
            if (!mWasPlaying)
            {
                GetComponent<VelocityHandler>().enabled = false;
                GetComponent<PlatformCharacter>().enabled = false;
                GetComponent<RagdollBlend>().enabled = false;
                foreach(Transform t in Track)
                {
					ActivateComponents(t, false);                
                }

            }
            
            // Let's deal with events now
            float nextPlayback = mPlayTime + PlaySpeed*Time.deltaTime;
            // Clamped at 0, so a negative PlaySpeed cannot seek before the start.
            nextPlayback = Mathf.Max(nextPlayback, 0);
            // Fires the recorded events that fall between the current time and the next one.
            mReplaySystem.TriggerEvents(gameObject, mPlayTime, nextPlayback);

            // Once past the end, playback stops with trimming at that point.
            if (nextPlayback > mReplaySystem.LengthInSeconds())
            {
                mPlayTime = nextPlayback;
                EndReplay(true);
            }
            else
            {
                ReplaySystem.MiscFrameData miscData;
                mReplaySystem.SetAtTime(mPlayTime, out miscData, false, false);
                
                // restore player mood
                if (playerMood)
                {
                    playerMood.SetMood(miscData.playerMood, 0.0f);
                }
				// Exposes the recorded ragdoll flag for the frame being shown.
				RagdollingInReplay = miscData.playerRagdolling;

                RagdollBlend ragdollBlend = GetComponent<RagdollBlend>();
                if(ragdollBlend != null)
                {
                    ragdollBlend.SetGhost(miscData.playerIsGhost);
                }

                mPlayTime = nextPlayback;
            }
        }
        else
        {
			RagdollingInReplay = false;
			
			// Playback stopped by some other path still gets its components restored here, without
			// trimming.
			if (mWasPlaying)
            {
                EndReplay(false);
            }
            
            // Update the recorded Streamtime at RECORDS_PER_SECOND
            recordingTime += Time.deltaTime;
            // Records when at least 1/30 s has passed since the last frame. For example, after
            // lastRecordTime 1.0 the next frame is at or after about 1.0333.
            if (recordingTime >= (lastRecordTime + 1.0f/RECORDS_PER_SECOND))
            {
                mReplaySystem.StartFrame(recordingTime);
                mReplaySystem.AddSamples(Track);                
                if (playerMood)
                {
                    mReplaySystem.AddSample(playerMood.GetMood());
                }
                // Reads the flags from the static RagdollBlend.activePlayer.
                mReplaySystem.AddSampleRagdolling(RagdollBlend.activePlayer.mRagdoll);
                mReplaySystem.AddSampleIsGhost(RagdollBlend.activePlayer.IsGhost);
                mReplaySystem.EndFrame();
                lastRecordTime = recordingTime;
            }
        }
        // Remembers this frame's state, so the start and end of playback can be detected.
        mWasPlaying = Playing;
    }
	
	private void ActivateComponents(Transform root, bool activate)
	{
		Rigidbody rigidbody = root.GetComponent<Rigidbody>();
		Animation anim = root.GetComponent<Animation>();
		// Deactivating always takes a fresh snapshot. Activating with no entry creates a default
		// one with all flags false, which wakes the rigidbody and leaves animation disabled.
		if (!activate || !m_restoreState.ContainsKey(root))
			m_restoreState[root] = new RestoreState();
		if(activate){
			// The rigidbody is woken only if it was awake, and animation is re-enabled only if it
			// was enabled before playback.
			if(rigidbody!=null && !m_restoreState[root].isSleeping)
				rigidbody.WakeUp();
			if(anim!=null && m_restoreState[root].isAnimationEnabled)
				anim.enabled = true;
		}
		else{
			if(rigidbody!=null)
			{
				m_restoreState[root].isKinematic = rigidbody.isKinematic;
				m_restoreState[root].isSleeping = rigidbody.IsSleeping();
			}
            
			if(anim!=null)
			{
				m_restoreState[root].isAnimationEnabled = anim.enabled;
				anim.enabled = false;
			}
		}
	}
	
}
