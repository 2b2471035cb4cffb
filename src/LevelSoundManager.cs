/*
 * Plays a level's music, ambience, one-shot effects and optional commentary through three child
 * AudioSources named Music, Ambience and Effects. Instance builds the object from the
 * Misc/LevelSoundManager resource on first use and keeps it across scene loads. Clips come from
 * GameManager.Instance.CurrentLevel, so the level calls need a current level. ApplySoundSettings
 * maps the user's music toggle to music volume and the SFX toggle to global listener volume.
 */
using UnityEngine;

public class LevelSoundManager : MonoBehaviour {

	private AudioSource m_Ambience;
	private AudioSource m_Music;
	private AudioSource m_Effects;

	public AudioClip MoneyTickSound;
	public float MusicVolume = 1.0f;

	public RandomSound m_ComedyImpacts;

	public string m_commentaryResPath;
	private Commentary m_commentarySfx;
	public bool m_enableCommentary;

	private static LevelSoundManager s_instance;
	
	/// <summary>
	/// Does not search the scene for an existing instance. If the resource fails to load, it
	/// returns null and tries again on the next access.
	/// </summary>
	public static LevelSoundManager Instance {
		get {
			if (s_instance == null) {
				GameObject levelSoundManagerObject = Instantiate(Resources.Load("Misc/LevelSoundManager")) as GameObject;
				if (levelSoundManagerObject)
                {
					s_instance = levelSoundManagerObject.GetComponent<LevelSoundManager>();
					DontDestroyOnLoad(levelSoundManagerObject);
				}
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Runs EnableCommentary first, so a prefab with commentary enabled gets its commentary object
	/// before the audio sources are looked up.
	/// </summary>
	void Awake () {
		EnableCommentary(m_enableCommentary);

		m_Music = transform.FindChild("Music").audio;
		m_Ambience = transform.FindChild("Ambience").audio;
		m_Effects = transform.FindChild("Effects").audio;
		// Lets the music ignore AudioListener.volume, so switching SFX off (listener volume 0)
		// does not mute the music.
		m_Music.ignoreListenerVolume = true;
		ApplySoundSettings();
	}

	public void EnterLevel()
    {
		GameManager gameManager = GameManager.Instance;
		PlayMusicLoop();
		m_Ambience.clip =gameManager.CurrentLevel.m_ambienceLoop;
		m_Ambience.Play();
		m_Ambience.loop = true;
	}

	public void ApplySoundSettings()
    {
		m_Music.volume = GameManager.Instance.m_userData.m_Music ? MusicVolume : 0f;
		AudioListener.volume = GameManager.Instance.m_userData.m_SFX ? 1f : 0f;
	}

	void OnDestroy () {
		m_Music.Stop();
		m_Ambience.Stop();
		m_Effects.Stop();
	}
	public void StartWipeoutMode()
    {
		m_Music.clip = GameManager.Instance.CurrentLevel.m_wipeoutLoop;
		m_Music.Play();
		m_Music.loop = true;
	}
	
	public void EndWipeoutMode()
    {
		PlayMusicLoop();
	}

	public void PlayResults()
    {
		m_Music.clip = GameManager.Instance.CurrentLevel.m_resultsLoop;
		m_Music.Play();
		m_Music.loop = true;
	}

	public void PlayOutro(bool win)
    {
		if (win)
        {
			PlayEffect(GameManager.Instance.CurrentLevel.m_outroJingle);
		}
        else
        {
			PlayEffect(GameManager.Instance.CurrentLevel.m_outroFailJingle);
		}
    }

    /// <summary>
    /// Ignores a missing source or clip. PlayOneShot lets effects overlap without replacing the
    /// source's clip.
    /// </summary>
    public void PlayEffect(AudioClip effect)
    {
        if (m_Effects && effect)
        {
            m_Effects.PlayOneShot(effect);
        }
    }
	
	/// <summary>
	/// Play is only called when the source is not already playing, so repeated calls do not restart
	/// the loop from the start.
	/// </summary>
	void PlayMusicLoop () {
		if (m_Music.clip != GameManager.Instance.CurrentLevel.m_musicLoop) {
			m_Music.clip = GameManager.Instance.CurrentLevel.m_musicLoop;
		}
		if (!m_Music.isPlaying) {
			m_Music.Play();
			m_Music.loop = true;
		}
	}

	public AudioClip ComedySound
    {
		get {
			return m_ComedyImpacts.ComedySound;
		}
	}

	/// <summary>
	/// The commentary object is created once, on the first enable, and parented under this object.
	/// Later disables keep it and only switch it off through SetEnabled.
	/// </summary>
	public void EnableCommentary(bool enable)
    {
		if(enable && m_commentarySfx == null)
        {
			GameObject commentaryObject = Instantiate(Resources.Load(m_commentaryResPath)) as GameObject;
			m_commentarySfx = commentaryObject.GetComponent<Commentary>();
			m_commentarySfx.transform.parent = transform;

		}
		AllowCommentary(enable);
		m_enableCommentary = enable;
	}
	
	public void AllowCommentary(bool allow)
    {
		if (m_commentarySfx != null)
        {
			m_commentarySfx.SetEnabled(allow);
		}
	}

	/// <summary>
	/// Plays only when commentary is flagged on and its object is active. The gameObject.active
	/// check skips commentary whose object has been deactivated.
	/// </summary>
	public void PlayIntroCommentary () {
		if (m_enableCommentary && m_commentarySfx.gameObject.active) {
			m_commentarySfx.Intro();
		}
	}
	
	public void PlayWinCommentary () {
		if (m_enableCommentary && m_commentarySfx.gameObject.active) {
			m_commentarySfx.Winning();
		}
	}
	
	public void PlayLoseCommentary () {
		if (m_enableCommentary && m_commentarySfx.gameObject.active) {
			m_commentarySfx.Losing();
		}
	}

	public void PlayImpactCommentary () {
		if (m_enableCommentary && m_commentarySfx.gameObject.active) {
			m_commentarySfx.Impact();
		}
	}
}
