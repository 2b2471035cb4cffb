/*
 * Drives the main menu page: it puts randomly chosen textures on the TV screens and switches each
 * screen again on its own countdown. It sends menu buttons to page transitions, popups, external
 * links or the platform leaderboard and achievement views, and it shows the daily gift box state.
 * Most button handlers turn off UIManager input, then run the real work by method name through
 * Invoke after the delay that HandleButtonPress returns. The texture lists are still empty during
 * OnAwake and are first filled in Update. A quit confirmed in the popup freezes time, saves player
 * prefs and kills the process a few frames later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class MainMenu : UIPage
{
    /// <summary>
    /// Parallel by index to TVStatic and m_Times, so TVStatic needs at least as many entries.
    /// Screen 0 uses show textures, and the first Update also addresses screen 1 directly.
    /// </summary>
    public GameObject[] TVScreens;
    public GameObject[] TVStatic;
    /// <summary>
    /// Resource paths loaded with Resources.Load on the first Update. A path that fails to load
    /// adds a null entry to the list.
    /// </summary>
    public string[] TVTexturesShowPaths;
    public string[] TVTexturesPaths;
    /// <summary>
    /// Bounds in seconds for each screen's random countdown, which is decremented by
    /// Time.deltaTime.
    /// </summary>
    public float MinTime;
    public float MaxTime;
    public string TutorialLevel = "Tutorial";
    public GameObject m_iOSOnlyObjects;

    public GameObject m_DailyGiftPopupPrefab;
    public GameObject m_OpenGiftBox;
    public GameObject m_ClosedGiftBox;

    /// <summary>
    /// Empty until the first Update fills them. SetRandomTVScreen leaves a screen's texture
    /// unchanged while the list it would pick from is empty.
    /// </summary>
    List<UnityEngine.Texture> TVTexturesShow = new List<UnityEngine.Texture>();
    List<UnityEngine.Texture> TVTextures = new List<UnityEngine.Texture>();

    /// <summary>
    /// Remaining seconds per screen, appended in OnAwake in TVScreens order so index i matches
    /// TVScreens[i].
    /// </summary>
    List<float> m_Times = new List<float>();

    /// <summary>
    /// Set while a gift popup opened by OpenGift is up and cleared in OnGiftCollected. While it is
    /// set, Escape does not offer the quit prompt.
    /// </summary>
    private DailyGift m_dailyGiftPopup;
    /// <summary>
    /// False until Update has loaded the textures once. OnAwake resets it so a fresh page reloads
    /// them.
    /// </summary>
    private bool hack = false;

    protected override void OnAwake()
    {
        foreach(GameObject o in TVScreens)
        {
            // HACK: The first one
            SetRandomTVScreen(o, o == TVScreens[0]);
            // For example, MinTime 2 and MaxTime 5 give a first switch somewhere between 2 and 5
            // seconds.
            m_Times.Add(UnityEngine.Random.Range(MinTime, MaxTime));
        }

        GameManager.Instance.CurrentShow = null;

        ShowBackButton(false, true);

        // Re-enables menu input when a native view controller is dismissed. OnDestroy removes this
        // handler, so the static event stops calling into a destroyed page.
        EtceteraManager.dismissingViewControllerEvent += OnViewControllerDismissed;

        if (GameManager.Instance.FromTutorial)
        {
            DialogueManager.DisplayPopup("PostTutorial");
        }

        hack = false;

        VertScrollingText text = GetComponentInChildren<VertScrollingText>();
        foreach (string t in GameManager.Instance.m_ticker)
            text.AddEntry(t);
    }

    void OnDestroy()
    {
        EtceteraManager.dismissingViewControllerEvent -= OnViewControllerDismissed;
    }

    void Start()
    {
        // OnApplicationPause calls Start again on resume, so authentication is retried and the
        // gift box state is refreshed each time the app returns.
        if (!GameCenterBinding.isPlayerAuthenticated())
            GameCenterBinding.authenticateLocalPlayer();

        // With a gift active, the open box appears only after a show has been played this session;
        // otherwise the closed box appears.
        bool isGiftActive = UI.IsDailyGiftActive();

        if (isGiftActive)
        {
            m_OpenGiftBox.SetActiveRecursively(GameManager.Instance.m_hasPlayedShowThisSession);
            m_ClosedGiftBox.SetActiveRecursively(!GameManager.Instance.m_hasPlayedShowThisSession);
        }
        else
        {
            // The box is activated before OnGiftCollected runs because SetActiveRecursively(true)
            // turns every child on, and the call after it switches the glow and light children
            // back off. In the other order the effects would stay visible.
            m_OpenGiftBox.SetActiveRecursively(true);

            OnGiftCollected();

            m_ClosedGiftBox.SetActiveRecursively(false);
        }

        DailyGiftUnitTest();

        if (m_iOSOnlyObjects != null)
            m_iOSOnlyObjects.SetActiveRecursively(false);
    }


    private void DailyGiftUnitTest()
    {
    }

    void OnViewControllerDismissed()
    {
        UIManager.instance.enabled = true;
    }

    /// <summary>
    /// Frames left before the process is killed; 0 means no quit is pending.
    /// </summary>
    int m_quit = 0;
    public void Update()
    {
        if (!hack)
        {
            // reload the TV assets on the main thread to avoid warnings
            TVTexturesShow.Clear();
            TVTextures.Clear();

            foreach (string s in TVTexturesPaths)
                TVTextures.Add(Resources.Load(s) as Texture);

            foreach (string s in TVTexturesShowPaths)
                TVTexturesShow.Add(Resources.Load(s) as Texture);

            // Screen 0 always gets a show texture and screen 1 a plain one, matching the isShow
            // rule used in OnAwake and in the loop below.
            SetRandomTVScreen(TVScreens[0], true);
            SetRandomTVScreen(TVScreens[1], false);

            hack = true;
        }

        float deltaTime = Time.deltaTime;
        // Each screen counts down on its own. For example, with 0.01 s left and deltaTime 0.016
        // the value drops to -0.006, so that screen gets a new texture, a new random countdown and
        // its static overlay reactivated.
        for (int i = 0; i < TVScreens.Length; ++i)
        {
            m_Times[i] -= deltaTime;
            if (m_Times[i] < 0)
            {
                SetRandomTVScreen(TVScreens[i], i == 0);
                m_Times[i] = UnityEngine.Random.Range(MinTime, MaxTime);
                TVStatic[i].SetActiveRecursively(true);
            }
        }

        // ConfirmAppQuit sets 3, so the kill happens on the third Update after it (3 to 2 to 1 to
        // 0). Update still runs with timeScale 0, but deltaTime is 0, so the TV countdowns above
        // stop while the quit is pending.
        if (m_quit > 0)
        {
            if (--m_quit == 0)
            {
                PlayerPrefs.Save();
                UnityEngine.Debug.Log("System.Diagnostics.Process.GetCurrentProcess().Kill()");
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
        }
        else if (!UIManager.instance.blockInput && UIManager.instance.enabled && Input.GetKeyDown(KeyCode.Escape))
        {
            if (!FrontendManager.Instance.PopupOpen() && m_dailyGiftPopup == null)
            {
                DialogueManager.DisplayPopup("ConfirmAppQuit", ConfirmAppQuit);
            }
        }
    }

    private void ConfirmAppQuit(bool val)
    {
        if (val)
        {
            Time.timeScale = 0;
            // Freezing timeScale stops game-time motion, while the frame-based m_quit countdown
            // keeps going.
            m_quit = 3; // wait a few frames for the animation to play
        }
    }

    public void PlayAShow()
    {
        UIManager.instance.enabled = false;
        // HandleButtonPress returns the delay before _PlayAShow runs. Input stays disabled until
        // the next page or a later handler enables it.
        Invoke("_PlayAShow", HandleButtonPress());
    }

    void _PlayAShow()
    {
        // A false return means the FirstTime popup was not shown, so the code goes straight to the
        // show page. Otherwise the player's choice arrives in handlePopupPlayTutorialFromShow.
        if(!DialogueManager.DisplayPopup("FirstTime", handlePopupPlayTutorialFromShow) )
        {
            GameManager.Instance.m_isPlayAShow = true;
            FrontendManager.Instance.Transition(FrontendManager.ePages.PlayAShow, 0);
        }
    }

    /// <summary>
    /// The event payload is alternating keys and values: Result, Yes or No, From, PlayAShow. A Yes
    /// sets the tutorial as the current level, copies its round type, hides the currency labels and
    /// loads the game once the exit animation ends.
    /// </summary>
    private void handlePopupPlayTutorialFromShow(bool result)
    {
        List<string> toPass = new List<string>();
        toPass.Add("Result");
        if (result)
        {
            //show the dialog
            DialogueManager.Clear();
            GameManager data = GameManager.Instance;
            data.SetCurrentLevel("TutorialLevel");
            GameManager.Instance.CurrentRoundType = data.CurrentLevel.m_type;

            toPass.Add("Yes");

            s_CommonFrontend.ShowCurrencyLabels(false, false);
            // The exit animation length is the Invoke delay, so the loading screen starts only
            // after the menu has animated out.
            float delay = PlayExitAnimNoEvent();
            Invoke("PlayTutorial", delay);
        }
        else
        {
            toPass.Add("No");
            // display no popup just start the show
            GameManager.Instance.m_isPlayAShow = true;
            FrontendManager.Instance.Transition(FrontendManager.ePages.PlayAShow, 0);
        }

        toPass.Add("From");
        toPass.Add("PlayAShow");
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.UI_PlayTutorialMessage, toPass));
    }

    /// <summary>
    /// Loads the game through the loading screen. The current level must already be set to the
    /// tutorial by the caller.
    /// </summary>
    void PlayTutorial()
    {
        FrontendManager.Instance.DisplayLoadingScreen("game");
    }

    void _playTutorial()
    {
        DialogueManager.DisplayPopup("ConfirmTutorial",_confirmTutorial);
    }

    /// <summary>
    /// On confirm, the loading step is scheduled after the length of the ExitAnim clip, with the
    /// back button hidden and disabled so the page cannot be left halfway.
    /// </summary>
    void _confirmTutorial(bool val)
    {
        if (val)
        {
            PlayExitAnimNoEvent();
            ShowBackButton(false, false);
            FrontendManager.Instance.EnableBackButton(false);
            Invoke("_loadTutorial", animation[ExitAnim.name].length);
            s_CommonFrontend.ShowCurrencyLabels(false, false);
        }
    }

    void _loadTutorial()
    {
        // The screen is destroyed before the level is set and the loading screen starts.
        DestroyScreen();

        GameManager data = GameManager.Instance;
        data.SetCurrentLevel("TutorialLevel");
        GameManager.Instance.CurrentRoundType = data.CurrentLevel.m_type;

        List<string> toPass = new List<string>();
        toPass.Add("From");
        toPass.Add("OptionMenu");
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Tuto_Start, null));

        FrontendManager.Instance.DisplayLoadingScreen("game");
    }

    public void PlayARound()
    {
        UIManager.instance.enabled = false;
        Invoke("_PlayARound", HandleButtonPress());
    }

    void _PlayARound()
    {
        if (!DialogueManager.DisplayPopup("FirstTime", handlePopupPlayTutorialFromRound))
        {
            GameManager.Instance.m_isPlayAShow = false;
            FrontendManager.Instance.Transition(FrontendManager.ePages.PlayARound, 0);
        }
    }

    /// <summary>
    /// Same flow as the show version, except that m_isPlayAShow is set false, the target is the
    /// PlayARound page, the currency labels are not hidden and From is PlayARound.
    /// </summary>
    void handlePopupPlayTutorialFromRound(bool result)
    {
        List<string> toPass = new List<string>();
        toPass.Add("Result");
        if (result)
        {
            //show the dialog
            DialogueManager.Clear();
            GameManager data = GameManager.Instance;
            data.SetCurrentLevel("TutorialLevel");
            GameManager.Instance.CurrentRoundType = data.CurrentLevel.m_type;

            toPass.Add("Yes");

            float delay = PlayExitAnimNoEvent();
            Invoke("PlayTutorial", delay);
        }
        else
        {
            toPass.Add("No");
            // display no popup just start the show
            GameManager.Instance.m_isPlayAShow = false;
            FrontendManager.Instance.Transition(FrontendManager.ePages.PlayARound, 0);
        }

        toPass.Add("From");
        toPass.Add("PlayARound");
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.UI_PlayTutorialMessage, toPass));
    }

    public void Options()
    {
        UIManager.instance.enabled = false;
        FrontendManager.Instance.Transition(FrontendManager.ePages.Options, HandleButtonPress());
    }

    public void Stats()
    {
        UIManager.instance.enabled = false;
        FrontendManager.Instance.Transition(FrontendManager.ePages.Stats, HandleButtonPress());
    }

    public void Store()
    {
        UIManager.instance.enabled = false;
        FrontendManager.Instance.Transition(FrontendManager.ePages.Shop, HandleButtonPress());
    }

    /// <summary>
    /// The guard on enabled input ignores repeated taps during the button delay. Leaderboards turns
    /// input back on itself.
    /// </summary>
    public void GameCenterL()
    {
        if (UIManager.instance.enabled)
        {
            UIManager.instance.enabled = false;
            float delay = HandleButtonPress();
            Invoke("Leaderboards", delay);
        }
    }

    public void GameCenterA()
    {
        if (UIManager.instance.enabled)
        {
            UIManager.instance.enabled = false;
            FrontendManager.Instance.Transition(FrontendManager.ePages.Achievements, HandleButtonPress());
        }
    }

    public void More()
    {
        UIManager.instance.enabled = false;
        Invoke("_HandleWebsite", HandleButtonPress());
    }

    public void Facebook()
    {
        UIManager.instance.enabled = false;
        Invoke("_HandleFacebook", HandleButtonPress());
    }

    public void Twitter()
    {
        UIManager.instance.enabled = false;
        Invoke("_HandleTwitter", HandleButtonPress());
    }

    public void Gift()
    {
        UIManager.instance.enabled = false;
        Invoke("_Gift", HandleButtonPress());
    }

    /// <summary>
    /// Offline, or with no configured link, the internal MoreGames page is used. Otherwise
    /// _MoreGames opens the web page after the button delay.
    /// </summary>
    void MoreGames()
    {
        UIManager.instance.enabled = false;
        if (Application.internetReachability == NetworkReachability.NotReachable || string.IsNullOrEmpty(GameManager.Instance.MoreGamesLink))
            FrontendManager.Instance.Transition(FrontendManager.ePages.MoreGames, HandleButtonPress());
        else
            Invoke("_MoreGames", HandleButtonPress());
    }

    /// <summary>
    /// Online, it opens the all-time leaderboard if the player is authenticated and shows
    /// GCLoginFail if not, then restores input either way.
    /// </summary>
    public void Leaderboards()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            DialogueManager.DisplayPopup("NoNet");
        else
        {
            if(GameCenterBinding.isPlayerAuthenticated())
				GameCenterBinding.showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope.AllTime);
			else
                DialogueManager.DisplayPopup("GCLoginFail");
            UIManager.instance.enabled = true;
        }
    }

    public void Achievements()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            DialogueManager.DisplayPopup("NoNet");
        else
        {
			if(GameCenterBinding.isPlayerAuthenticated())
				GameCenterBinding.showAchievements();
			else
                DialogueManager.DisplayPopup("GCLoginFail");
            UIManager.instance.enabled = true;
        }
    }

    /// <summary>
    /// A gift opens only when a gift is active and a show has been played this session. It cancels
    /// the pending notification, spawns the popup and waits for OnCollected.
    /// </summary>
    void OpenGift()
    {
        if (UI.IsDailyGiftActive() == true && GameManager.Instance.m_hasPlayedShowThisSession == true)
        {
            GameManager.Instance.CancelGiftNotification();

            GameObject dailyGiftPopup = Instantiate(m_DailyGiftPopupPrefab) as GameObject;

            m_dailyGiftPopup = dailyGiftPopup.GetComponent<DailyGift>();
            m_dailyGiftPopup.OnCollected += OnGiftCollected;
        }
        else
        {
            DialogueManager.DisplayPopup("GiftWait");
        }
    }

    void GiftFail()
    {
        DialogueManager.DisplayPopup("GiftPlayGame");
    }

    void OnGiftCollected()
    {
        // Each FindChild name must match a child of the open box. A missing child makes
        // .gameObject throw a NullReferenceException.
        GameObject sunRay = m_OpenGiftBox.transform.FindChild("SunRayAnimParent").gameObject;
        sunRay.SetActiveRecursively(false);

        GameObject glow1 = m_OpenGiftBox.transform.FindChild("monValleyNightGlow").gameObject;
        glow1.SetActiveRecursively(false);

        GameObject glow2 = m_OpenGiftBox.transform.FindChild("monValleyNightGlow2").gameObject;
        glow2.SetActiveRecursively(false);

        GameObject ufoBeam = m_OpenGiftBox.transform.FindChild("monValleyNightUFO_beam").gameObject;
        ufoBeam.SetActiveRecursively(false);

        GameObject pointLight = m_OpenGiftBox.transform.FindChild("Point light").gameObject;
        pointLight.SetActiveRecursively(false);

        // Clearing the flag means the next gift needs another show. Clearing m_dailyGiftPopup
        // below lets Escape offer the quit prompt again.
        GameManager.Instance.m_hasPlayedShowThisSession = false;
        GameManager.Instance.ScheduleNextGiftNotification();

        m_dailyGiftPopup = null;
    }

    /// <summary>
    /// Both handlers are removed so that one authentication result triggers one action.
    /// Achievements win if both flags are set, and both flags are cleared afterwards.
    /// </summary>
    void handleGameCenterLoggedIn()
    {
        // unsubscribe from further log in events here so we don't get any false positives
        GameCenterManager.playerAuthenticated -= handleGameCenterLoggedIn;
        GameCenterManager.playerFailedToAuthenticate -= handleGameCenterLogInFailed;

        if (wantsAchievements)
            Achievements();
        else if (wantsLeaderboards)
            Leaderboards();

        wantsAchievements = false;
        wantsLeaderboards = false;
    }

    void handleGameCenterLogInFailed(string error)
    {
        // unsubscribe from further log in events here so we don't get any false positives
        GameCenterManager.playerAuthenticated -= handleGameCenterLoggedIn;
        GameCenterManager.playerFailedToAuthenticate -= handleGameCenterLogInFailed;

        DialogueManager.DisplayPopup("GCLoginFail");
    }


    void PlayTutorialClick()
    {
        UIManager.instance.enabled = false;
        Invoke("_playTutorial", HandleButtonPress());
    }

    /// <summary>
    /// Read and cleared by handleGameCenterLoggedIn to decide which view to open after login.
    /// </summary>
    private bool wantsLeaderboards = false;
    private bool wantsAchievements = false;
    public AudioClip SoundIntroBase;
    public AudioClip SoundIntroArms;

    /// <summary>
    /// Plays only when the object has an AudioSource, so a missing component just skips the sound.
    /// </summary>
    public void Sound_IntroBase()
    {
        if (audio)
        {
            audio.PlayOneShot(SoundIntroBase);
        }
    }

    public void Sound_IntroArms()
    {
        if (audio)
        {
            audio.PlayOneShot(SoundIntroArms);
        }
    }

    /// <summary>
    /// Integer Random.Range excludes its upper bound, so a list of 3 gives index 0, 1 or 2. A show
    /// request with no show textures falls back to the plain list, and with both lists empty the
    /// texture stays as it is.
    /// </summary>
    private void SetRandomTVScreen(GameObject TV, bool isShow)
    {
        if (isShow && TVTexturesShow.Count > 0)
            TV.renderer.material.mainTexture = TVTexturesShow[UnityEngine.Random.Range(0, TVTexturesShow.Count)];
        else if (TVTextures.Count > 0)
            TV.renderer.material.mainTexture = TVTextures[UnityEngine.Random.Range(0, TVTextures.Count)];
    }

    /// <summary>
    /// Offline shows the NoNet popup. Online opens the configured link in the browser and
    /// re-enables input.
    /// </summary>
    void _HandleFacebook()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            DialogueManager.DisplayPopup("NoNet");
        else
        {
            Application.OpenURL(GameManager.Instance.FaceBookWebLink);
            UIManager.instance.enabled = true;
        }
    }

    void _HandleTwitter()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            DialogueManager.DisplayPopup("NoNet");
        else
        {
            Application.OpenURL(GameManager.Instance.TwitterWebLink);
            UIManager.instance.enabled = true;
        }
    }

    /// <summary>
    /// Builds a store gifting URL around appID and opens it. Offline shows NoNet instead.
    /// </summary>
    void _Gift()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            DialogueManager.DisplayPopup("NoNet");
        else
        {
            string appID = "YOUR_APP_ID";
            string url = "itms-appss://buy.itunes.apple.com/WebObjects/MZFinance.woa/wa/giftSongsWizard?gift=1&salableAdamId=" + appID +
                "&productType=C&pricingParameter=STDQ&mt=8&ign-mscache=1";
            Application.OpenURL(url);
            UIManager.instance.enabled = true;
        }
    }

    void _HandleWebsite()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
            DialogueManager.DisplayPopup("NoNet");
        else
        {
            Application.OpenURL(GameManager.Instance.WipeoutWebLink);
            UIManager.instance.enabled = true;            
        }
    }

    /// <summary>
    /// Re-enables input, dispatches the more-games analytics event and opens the link in an in-app
    /// web view.
    /// </summary>
    void _MoreGames()
    {
        UIManager.instance.enabled = true;
        ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.UI_MoreGameSelected, null));
        Web.ShowWebPage(GameManager.Instance.MoreGamesLink, true);
    }

    /// <summary>
    /// Only resume (paused false) reruns Start to refresh authentication and the gift box.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            Start();
        }
    }
}
