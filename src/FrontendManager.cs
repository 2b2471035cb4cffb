/*
 * Runs front-end menu navigation. Each ePages value maps through the Pages array to a prefab
 * loaded from Resources; entering a page creates an instance under this object and plays its enter
 * animation. A stack of visited pages backs navigation. SetState switches at once and pushes the
 * new page, while Transition and PreviousState only record the target in m_NextState and start the
 * exit, leaving DoTransition to enter and push it. The class also plays intro music followed by a
 * looping track, shows and hides the currency purchase popup around the current page's animations,
 * and starts the async scene load behind a loading screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
public class FrontendManager : MonoBehaviour
{
	/// <summary>
	/// NONE is a sentinel meaning "no page"; m_NextState and GameManager.ForcedScreen use it to
	/// mean nothing is queued.
	/// </summary>
	public enum ePages
	{
		MainMenu,
		PlayARound, 
		SelectARound,
		CharacterSelect,
		Options,
		RoundInfo,
		PlayAShow,
		ShowInfo,
		Shop,
		Credits,
		Stats,
		Legal,
		MoreGames,
		Achievements,
        NONE
	}

	[System.Serializable]
	public class Page
	{
		public ePages Name;
		public GameObject m_GO; 
		private GameObject m_prefab;
		public string m_PrefabPath;

		/// <summary>
		/// Loads on first access and caches the result; after Unload the next access loads from
		/// m_PrefabPath again. The `as` cast yields null if the asset is missing or is not a
		/// GameObject.
		/// </summary>
		public GameObject Prefab
		{
			get
			{
				if (m_prefab==null)
				{
					m_prefab = Resources.Load(m_PrefabPath) as GameObject;
				}
				return m_prefab;
			}
		}

		public void Unload()
		{
			m_prefab= null;
		}
	}

    public ePages FirstState;
	public Page[] Pages;
	
	public GameObject m_GameManager;
	public GameObject m_AchievementManager;
	
	public GameObject BackButton;
	public AnimationClip BackButtonEnter;
	public AnimationClip BackButtonExit;
	
	public AudioClip IntroMusic;
	public string m_musicPath;
	public AudioClip m_musicLoop;
	
	public AudioClip buyCurrencySound;

	public GameObject LoadingScreen;
	
	public GameObject IntroPlayer;
	public GameObject LoopPlayer;
	public GameObject EffectPlayer;
	
	public float MusicVolume = 1;
	
	/// <summary>
	/// Instance of the most recently created page; ExitState and the currency popup code act on it.
	/// </summary>
	private GameObject	m_CurrentState;

    /// <summary>
    /// Target page set by Transition or _previousState and consumed by DoTransition.
    /// </summary>
    private ePages      m_NextState = ePages.NONE;
    private ePages      m_LastState;
	
	/// <summary>
	/// Top is the current page. It is created in Start, so SetState, Transition and back navigation
	/// depend on Start having run.
	/// </summary>
	private Stack<ePages> 	m_Stack;
    private ePages          m_PreviousPage;
	
	private string	m_SceneToLoad="game";
	private GameObject	m_LoadingScreenInst = null;
	
	public GameObject MTXPopup = null;
	private GameObject m_currencyPopup = null;
	public bool m_mtxDisplay = false;
	/// <summary>
	/// Remembers whether the back button was visible when the currency popup opened, so
	/// _hideCurrencyPopup can restore it.
	/// </summary>
	bool hadBack = false;
	
	/// <summary>
	/// Uses the inspector clip if set, otherwise loads it from m_musicPath on first access;
	/// OnDestroy unloads it.
	/// </summary>
	public AudioClip MusicLoop
	{
		get
		{
			if (m_musicLoop == null)
			{
				m_musicLoop = Resources.Load(m_musicPath) as AudioClip;
			}
			return m_musicLoop;
		}
	}
	
	public bool PopupOpen()
	{
		return DialogueManager.PopupOpen() || m_currencyPopup.active;
	}
	
	void Awake()
	{
		// vital to make sure the time is running normally on the front-end as during gameplay it may be paused or slowed down
		Time.timeScale = 1f;
		
		// cache popup manager
		DialogueManager.Instance.PreCreatePopup();
			
		if (MTXPopup)
		{
			// The popup is created once and kept hidden. Its close callback is PreviousState,
			// which closes the popup instead of navigating while m_mtxDisplay is true.
			m_currencyPopup = Instantiate(MTXPopup) as GameObject;
			m_currencyPopup.SetActiveRecursively(false);
			BuyCurrencyPopup popup = m_currencyPopup.GetComponent<BuyCurrencyPopup>();
			if (popup)
				popup.closeCallback += PreviousState;
		}
		
		// DisplayCurrencyBuy ignores every request while this is false.
		CanBuyCurrency = true;
	}
	
    public bool BackButtonPresent { get; set; }
    public bool BuyingSoftNotHard { get; set; }

	// Use this for initialization
	void Start () 
	{
		// speed up 
		BackButton.animation[BackButtonEnter.name].speed *= 2;
		BackButton.animation[BackButtonExit.name].speed *= 2;
		
		// Creates the achievement manager from its prefab if none exists; an existing one is
		// serialized, reports achievements, and PlayerPrefs are written to disk.
		if (AchievementManager.Instance==null)
		{
			GameObject.Instantiate(m_AchievementManager);
		}
		else
		{
			AchievementManager.Instance.Serialize(string.Empty);
			AchievementManager.Instance.ReportAchievements();
			PlayerPrefs.Save();
		}
		
		if (GameManager.Instance==null)
		{
			GameObject.Instantiate(m_GameManager);
		}
		
		// The first manager to start claims the singleton; later ones only log and leave it
		// unchanged.
		if (s_instance != null && s_instance != this)
		{
			Debug.Log("Possibly multiple frontend managers in the scene");
		}
		else
		{
			s_instance = this;
		}
		
		m_Stack = new Stack<ePages>();
		
		// update per preferences
		SetMusic(GameManager.Instance.m_userData.m_Music);
		SetSFX(GameManager.Instance.m_userData.m_SFX);

        // A screen forced by GameManager opens instead of FirstState and also becomes
        // PreviousPage. It is reset to NONE so it applies only once.
        if (GameManager.Instance.ForcedScreen != ePages.NONE)
        {
            SetState(GameManager.Instance.ForcedScreen);
            m_PreviousPage = GameManager.Instance.ForcedScreen;
            GameManager.Instance.ForcedScreen = ePages.NONE;
        }
        else
        {
		    SetState(FirstState);
        }
		
		// The loading screen is created hidden up front; DisplayLoadingScreen activates it.
		m_LoadingScreenInst = Instantiate(LoadingScreen) as GameObject;
		if (m_LoadingScreenInst!=null)
			m_LoadingScreenInst.SetActiveRecursively(false);
		
		ScreenResolutionManager.Instance.Layout(null);
		
		// playing intro and queuing loop
		int delay = 0;
		if (IntroMusic && IntroPlayer)
		{
			IntroPlayer.audio.clip = IntroMusic;
			IntroPlayer.audio.Play();
			IntroPlayer.audio.loop = false;
			
			// work out when to start music
			delay = IntroMusic.samples;
			float timebase = 44100f / IntroMusic.frequency;
			delay = (int)(delay*timebase);
		}
		
		// With no intro clip or player, the delay stays 0 and the loop starts at once.
		PlayLoop(delay);
		
		// setup backbutton
		foreach(SpriteText label in BackButton.GetComponentsInChildren<SpriteText>())
		{
			// A label whose userData is non-empty treats it as a localisation key.
			if (label.userData.Length > 0)
			{
				label.Text =  Language.Get(label.userData);
			}
		}
		
		// clean up because we are front end
		GameManager.Instance.UnloadCharacterResources();
		GameManager.Instance.UnloadLevelResources();
		GameManager.Instance.UnloadShowResources();
		ItemDataBank.Instance.UnloadHats();
		ItemDataBank.Instance.UnloadMTXItems();
	}
	
	/// <summary>
	/// Switches immediately, with no delay. m_NextState is left untouched.
	/// </summary>
	public void SetState(ePages state)
	{
        ExitState();
        EnterState(state);
        m_Stack.Push(state);
	}
	
	Page GetPage(ePages state)
	{
		foreach (Page page in Pages)
		{
			if (page.Name==state)
				return page;	
		}
		return null;
	}
	Page GetPage(GameObject go)
	{
		foreach (Page page in Pages)
		{
			if (page.m_GO== go)
				return page;	
		}
		return null;
	}
	
	public ePages GetCurrentState()
	{
		// An empty stack reports MainMenu.
		return (m_Stack.Count==0)?ePages.MainMenu:m_Stack.Peek();
	}
	
	public void PreviousState()
	{
        // While the currency popup is shown, back closes the popup and does not change the page.
        if (m_mtxDisplay)
        {
            DisplayCurrencyBuy(false, false);
            return;
        }
		
		// Repeat presses are ignored while an exit or back step is still scheduled.
		if (IsInvoking("ExitState") || IsInvoking("_previousState"))
			return;
		
		// UI input is disabled, and the back step runs after the delay returned by
		// UI.HandleButtonPress.
		UIManager.instance.enabled = false;
		Invoke("_previousState", UI.HandleButtonPress());
	}
	
	void _previousState() 
    {
		// Pops the current page and the page beneath it; the latter becomes m_NextState and is
		// pushed again by DoTransition. Example: [MainMenu, Options, Shop] becomes [MainMenu],
		// with PreviousPage set to Shop and the next page to Options; after DoTransition the stack
		// is [MainMenu, Options].
		if (m_Stack.Count>1)
		{
			m_PreviousPage = m_Stack.Pop();
			m_NextState = m_Stack.Pop();
			ExitState();
		}
		else
		{
			// go to main if one in stack as last item is always main so fail safe
			m_PreviousPage = ePages.MainMenu;
			m_NextState = ePages.MainMenu;
			ExitState();
		}
	}
	
	public void Transition(ePages state, float delay)
	{
		// While an exit is already scheduled, later calls are dropped and the first target wins.
		if (IsInvoking("ExitState"))	
			return;
		
		Invoke("ExitState", delay);
		
        if (m_NextState != ePages.NONE)
			Debug.Log("Transitioning when already got state queued");
		
		// Records the page being left before the target is queued.
		m_PreviousPage = m_Stack.Peek();
		
        m_NextState = state;
	}
	
    public void DoTransition()
    {
        // Clearing m_NextState makes a second call do nothing until something new is queued.
        if (m_NextState != ePages.NONE)
        {
            EnterState(m_NextState);
            m_Stack.Push(m_NextState);
            m_NextState = ePages.NONE;
        }
    }

	// remove a page setup
	public void DestroyPage(GameObject pageGO)
	{
		// For a known page, the instance is destroyed and the cached prefab released so it is
		// reloaded on next entry; any other object is simply destroyed.
		Page page = GetPage(pageGO);
		if (page!=null)
		{
			if (page.m_GO!=null)
			{
				Destroy(page.m_GO);
				page.Unload();
				page.m_GO = null;
			}
		}
		else
		{
			Destroy(pageGO);
		}
	}

	/// <summary>
	/// The scene name is kept for LoadLevel, and the loading screen is marked to survive the scene
	/// change.
	/// </summary>
	public void DisplayLoadingScreen(string sceneToLoad)
	{
		m_SceneToLoad = sceneToLoad;
		if (m_LoadingScreenInst!=null)
		{
			DontDestroyOnLoad(m_LoadingScreenInst);
			m_LoadingScreenInst.SetActiveRecursively(true);
			(m_LoadingScreenInst.GetComponent<LoadingScreen>()).StartLoading();			
		}
	}
	
	public bool CanBuyCurrency { get; set; }
	
	public void DisplayCurrencyBuy(bool val, bool showHard, bool playSound = false, string wantedItemId = "non")
	{
		// Requests are dropped when buying is disabled, a dialogue is open, or the popup is
		// already in the requested state, so val only toggles.
		if (!CanBuyCurrency || DialogueManager.PopupOpen() || val == m_mtxDisplay)
			return;
		
		// Opening while offline shows a message and leaves m_mtxDisplay unchanged.
		if (val && Application.internetReachability == NetworkReachability.NotReachable)
		{
			DialogueManager.DisplayPopup("NoNetCurrency");
			return;
		}
		
		// With no current page nothing is animated, but m_mtxDisplay is still updated below.
		if (m_CurrentState)
		{
        	UIManager.instance.enabled = false;
			if (!val)
			{
				// Closing plays the popup's exit clip and hides it after the clip's length, or at
				// once if there is no popup.
				float delay = 0;
				if (m_currencyPopup)
				{
					m_currencyPopup.animation.Play("BuyCurrencyPopUp_exit");
					delay = m_currencyPopup.animation["BuyCurrencyPopUp_exit"].length;
				}
				
				Invoke("_hideCurrencyPopup", delay);
			}
			else
			{
				if (playSound && buyCurrencySound)
					EffectPlayer.audio.PlayOneShot(buyCurrencySound);
				
				// Opening hides the back button, shows the popup once the page's exit animation
				// ends, and configures the popup straight away.
				hadBack = BackButtonPresent;
				if (BackButtonPresent)
				{
					ShowBackButton(false, false);
				}
				
				UIPage page = m_CurrentState.GetComponent<UIPage>();
				Invoke("_displayCurrencyPopup", page.PlayExitAnimNoEvent());
				m_currencyPopup.GetComponent<BuyCurrencyPopup>().ShowHard(showHard, wantedItemId);
			}
		}
		
		// The flag flips now, even though the show or hide happens after a delay.
		m_mtxDisplay = val;
	}
	
	public void SetMusic(bool enable)
	{
		// Music players get MusicVolume when enabled and 0 when disabled.
		SetSound(IntroPlayer, enable?MusicVolume:0);
		SetSound(LoopPlayer, enable?MusicVolume:0);
	}
	public void SetSFX(bool enable)
	{
		SetSound(EffectPlayer, enable?1:0);
		// Muting the listener silences the effects. SetSound sets ignoreListenerVolume on each
		// player, so the music players keep their own volume.
		AudioListener.volume = enable?1:0;
	}
	
	static private FrontendManager	s_instance = null;
	static public FrontendManager Instance
	{
		get
		{
			return s_instance;
		}
	}
	
    public ePages PreviousPage
    {
        get
        {
            return m_PreviousPage;
        }
    }
	
	private void _displayCurrencyPopup()
	{
		// Re-enables the UI input that DisplayCurrencyBuy disabled.
		UIManager.instance.enabled = true;
		if (m_currencyPopup)
		{
			m_currencyPopup.SetActiveRecursively(true);
			m_currencyPopup.animation.Play("BuyCurrencyPopUp_intro");
			m_currencyPopup.GetComponent<BuyCurrencyPopup>().Setup();
		}
	}
	
	private void _hideCurrencyPopup()
	{
		if (m_currencyPopup)
		{
			m_currencyPopup.SetActiveRecursively(false);
		}
		// Brings the page back with its enter animation and restores the back button if it was
		// showing.
		UIPage page = m_CurrentState.GetComponent<UIPage>();
        UIManager.instance.enabled = true;
        page.PlayEnterAnim();
		
		if (hadBack)
		{
			ShowBackButton(true, false);
		}
	}
	
	public void ShowBackButton(bool show, bool immediate)
	{
		if (BackButton)
		{
			// Showing activates the button at once. Hiding without immediate leaves it active so
			// the exit clip can play, and a clip plays only when visibility actually changes.
			if (immediate || show)
				BackButton.SetActiveRecursively(show);
			
			BackButton.animation.clip = show?BackButtonEnter:BackButtonExit;
			
			if (BackButtonPresent != show)
				BackButton.animation.Play();
			
            BackButtonPresent = show;
			
			// disable controller for the button to stop any events being given to the collider behind
			EnableBackButton(show);
		}
	}
	
	// CORE PROCESSING

    void ExitState()
    {
        if (m_CurrentState != null)
        {
            // Only asks the page to run its exit; the next page is not created here.
            UIPage page = m_CurrentState.GetComponent<UIPage>();
            if (page != null)
            {
                page.ExitScreen();
            }
        }
    }

    void EnterState(ePages page)
    {
		// Page creation runs as a coroutine started by name.
		StartCoroutine("CreateNewState", page); 
	}
	
	IEnumerator CreateNewState(ePages pageType)
	{
		Page page = GetPage(pageType);
		// Each entry creates a fresh instance and overwrites page.m_GO with it.
		m_CurrentState = Instantiate (page.Prefab) as GameObject;
 
		PreRenderer.Instance.PreRender(m_CurrentState);
		page.m_GO = m_CurrentState;
		
		m_CurrentState.transform.parent = transform;
		
		// Every component on the page root receives PlayEnterAnim.
		m_CurrentState.SendMessage("PlayEnterAnim");
		// recalculate
		ScreenResolutionManager.Instance.Layout(m_CurrentState);
		
		// All work is done before this single one-frame yield.
		yield return null;
	}
	
	void PlayLoop(int delay)
	{
		if (MusicLoop && LoopPlayer)
		{
			LoopPlayer.audio.clip = MusicLoop;
			// The delay is in samples at 44100 Hz, as computed in Start.
			LoopPlayer.audio.Play((ulong)delay);
			LoopPlayer.audio.loop = true;
		}
	}
	
	void SetSound(GameObject player, float volume)
	{
		// Lets volume be set per player regardless of AudioListener.volume.
		player.audio.ignoreListenerVolume = true;
		player.audio.volume = volume;
	}
	
	public void  LoadGame()
	{
		// The main camera is turned off before the scene in m_SceneToLoad starts loading.
		Camera.main.gameObject.active = false;
		StartCoroutine("LoadLevel");
	}
	
	IEnumerator LoadLevel()
	{
		// Polls once per frame until the async load completes.
		AsyncOperation op = Application.LoadLevelAsync(m_SceneToLoad);
		while (!op.isDone)
		{
			yield return null;
		}
	}
	
	public void EnableBackButton(bool enable)
	{
        // Toggles input on the child UIButton without hiding the button.
        if (this.BackButton != null && this.BackButton.GetComponentInChildren<UIButton>() != null)
            this.BackButton.GetComponentInChildren<UIButton>().controlIsEnabled = enable;
	}
	
	void OnDestroy()
	{
		// Stops the loop and unloads the music clip, whether it was loaded here or assigned in the
		// inspector.
		if (LoopPlayer!=null)
		{
			LoopPlayer.audio.Stop();
		}
		if (m_musicLoop!=null)
		{
			Resources.UnloadAsset(m_musicLoop);
		}
	}
}
