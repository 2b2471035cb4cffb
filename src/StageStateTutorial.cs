/*
 * Runs the tutorial level and exposes itself through a static Instance for other components. Awake
 * resets the hat and character, and OnStarted creates the character after half a second and fades
 * out. SetMessage and CancelMessage show one tutorial message at a time; a message keeps a minimum
 * display time, and later requests are queued for Update to replay. On a wipeout, a wipeout screen
 * runs, then a fade-in respawns the character and a fade-out resumes play. EndTutorial sets
 * m_ending, which turns the next fade-in into the outro scene and the next fade-out into an end
 * popup that leads back to the main menu.
 */
using UnityEngine;

public class StageStateTutorial : StageState
{
    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy only if it still points to this object.
    /// </summary>
    public static StageStateTutorial Instance
    {
        get;
        private set;
    }

    private GameObject m_wipeoutScreen;
    private GameObject m_tutorialMessagePrefab;
    private GameObject m_currentMessage;
    /// <summary>
    /// Before the HUD exists, or while ending, holds the ID to show later rather than the ID on
    /// screen.
    /// </summary>
    string m_currentLocID = null;
    bool m_started = false;
    /// <summary>
    /// Seconds left before the current message is force-cancelled; 0 means no timeout.
    /// </summary>
    float m_messageTimeout;
    float m_messageStartTime;

    /// <summary>
    /// Bitmask with one bit per PlayerBehaviour value, set by RegisterPlayerState.
    /// </summary>
    uint m_playerStates;

    bool m_ending;
    /// <summary>
    /// Time of the last respawn after a wipeout; 0 until the first one.
    /// </summary>
    float m_characterCreationTime;
    float m_minimumTime;

    GameObject m_overrideRespawnPoint;

    /// <summary>
    /// Pending request applied by Update once the minimum time passes; a null queuedMessage means a
    /// deferred cancel.
    /// </summary>
    bool queued;
    string queuedMessage;
    float queuedTimeout;
    float queuedMin;

    bool m_isPaused;
    string m_endTutoLocID;

    bool m_redirectToFrontEnd = false;
    bool m_goToFirstShow = false;

    /// <summary>
    /// Set by OnApplicationPause and turned into a PauseStart event on the next Update.
    /// </summary>
    bool m_minimised = false;

    private void Awake()
    {
        ItemDataBank.Instance.CurrentHat = null;
        GameManager.Instance.SetCharacter("char_WhiteFemale");

        Destroy(GameObject.FindGameObjectWithTag("LoadingScreen"));

        Instance = this;
        m_tutorialMessagePrefab = Resources.Load("UI/TutorialMessage", typeof(GameObject)) as GameObject;

        DialogueManager.EnsureCreated();
    }

    private void OnDestroy()
    {
        if (this == Instance) Instance = null;
        if (m_currentMessage != null)
        {
            Destroy(m_currentMessage);
        }
    }

    public void ClearPlayerStates()
    {
        m_playerStates = 0;
    }

    public void RegisterPlayerState(PlayerBehaviour pb)
    {
        // Behaviour value 3 sets bit 8; values must stay below 32, since an int shift by 32 wraps
        // to bit 0.
        m_playerStates |= (uint)(1 << (int)(pb));
    }

    public bool HasPlayerUsedState(PlayerBehaviour pb)
    {
        return (m_playerStates & (uint)(1 << (int)(pb))) != 0;
    }

    public bool HasPlayerRespawned(float timeWindow = 1)
    {
        // Example: respawn at 10.0 with the default window gives true until 11.0; false before any
        // respawn.
        if (m_characterCreationTime > 0)
        {
            return Time.time < m_characterCreationTime + timeWindow;
        }


        return false;
    }

    public void SetRestartPoint(GameObject respawnPoint)
    {
        m_overrideRespawnPoint = respawnPoint;
    }

    public void EndTutorial(string locID, float time)
    {
        // Repeat calls are ignored once ending has begun.
        if (!m_ending)
        {
            m_endTutoLocID = locID;

            ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.Tuto_Complete, null));

            CancelMessage(true);
            // Called before m_ending is set, so the message is shown at once rather than only
            // recorded.
            SetMessage(m_endTutoLocID, 0, 3);
            m_ending = true;

            StateMachine.startFadeIn();
            GameManager.Instance.FromTutorial = true;
        }
    }

    protected override void OnStarted()
    {
        // Invoked by name after 0.5 seconds; renaming StartTuto breaks this call.
        Invoke("StartTuto", 0.5f);

        DialogueManager.CountPopupAsSeen("FirstTime");

        CourseDescriptor.UpdateMaterials(GameObject.Find("RoundObstacles"));
        EnvData.UpdateLighting();

        GameObject roundObstacles = GameObject.Find("RoundObstacles");

        Object[] waterObjs = GameObject.FindObjectsOfType(typeof(Water));

        foreach (Water water in waterObjs)
        {
            water.PostLoad(roundObstacles);
        }

        AllowPause = true;
    }

    private void StartTuto()
    {
        GameObject character = StateMachine.CreateCharacter();
        character.GetComponent<InputHandler>().InputState = true;
        Camera.main.GetComponent<CameraController>().SetTarget(character.GetComponent<PlayerController>().CameraRoot);
        Camera.main.GetComponent<PlatformerCamera>().enabled = true;
        Camera.main.GetComponent<PlatformerCamera>().SetTarget(character.GetComponent<PlatformCharacter>());
        LevelSoundManager.Instance.ApplySoundSettings();

        // This first fade-out reaches OnFadeOutFinished with no HUD, which creates it.
        StateMachine.startFadeOut();
    }

    protected override void OnUpdate()
    {

    }

    protected override void OnExit()
    {

    }

    public void CancelMessage(bool force = false)
    {
        // Within the minimum time, an unforced cancel is queued: a message shown at 5.0 with
        // minimum 3 and cancelled at 6.0 disappears at 8.0.
        if (!force && Time.time < m_messageStartTime + m_minimumTime)
        {
            queued = true;
            queuedMessage = null;
            return;
        }
        if (m_currentMessage)
        {
            m_currentLocID = null;
            // The reference is cleared at once so a new message can be created while the old one
            // plays its hide animation and is destroyed after it.
            m_currentMessage.animation.Play("TutorialMessage_Hide");
            Destroy(m_currentMessage, m_currentMessage.animation["TutorialMessage_Hide"].length);
            m_currentMessage = null;
        }
        m_messageTimeout = 0;
    }

    public void SetMessage(string locID, float newTimeout = 0, float newMinimum = 3)
    {
        // Before start or while ending, only the ID is recorded and no message object is created.
        if (!m_started || m_ending)
        {
            m_currentLocID = locID;
        }
        else if (locID != m_currentLocID)
        {
            // A different ID arriving within the current message's minimum time replaces any
            // earlier queued request.
            if (Time.time < m_messageStartTime + m_minimumTime && !string.IsNullOrEmpty(m_currentLocID))
            {
                queued = true;
                queuedMessage = locID;
                queuedTimeout = newTimeout;
                queuedMin = newMinimum;
            }
            else
            {
                // An empty or null ID just clears the message and sets the minimum time to 0.
                CancelMessage(true);
                queued = false;
                m_currentLocID = locID;
                m_messageStartTime = Time.time;
                if (!string.IsNullOrEmpty(locID))
                {
                    m_minimumTime = newMinimum;
                    m_currentMessage = Instantiate(m_tutorialMessagePrefab) as GameObject;
                    m_currentMessage.GetComponentInChildren<SpriteText>().Text = Language.Get(locID);
                }
                else
                {
                    m_minimumTime = 0;
                }
            }
        }

        // The timeout is set even when the message was only queued or recorded, and repeating the
        // current ID refreshes it.
        if (!string.IsNullOrEmpty(locID) && newTimeout > 0)
        {
            m_messageTimeout = newTimeout;
        }
    }

    private void CreateWipeoutScreen()
    {
        StateMachine.HUD.GetComponent<MainHUD>().SetActive(false);
        m_wipeoutScreen = StateMachine.CreateWipeoutScreen();

        // The fade starts after the wipeout screen's clip length, unless SkipWipeout starts it
        // earlier.
        Invoke("BeginFade", m_wipeoutScreen.animation.clip.length);

        CancelMessage();
    }

    void Update()
    {
        // Input stays disabled every frame once ending, while a character exists.
        if (m_ending && StageStateMachine.Instance.Character)
        {
            StageStateMachine.Instance.Character.GetComponent<InputHandler>().InputState = false;
        }
        if (m_messageTimeout > 0)
        {
            m_messageTimeout -= Time.deltaTime;
            if (m_messageTimeout <= 0)
            {
                CancelMessage(true);
            }
        }
        // Replays the queued request; a null message becomes an immediate clear through
        // SetMessage's empty-ID branch.
        if (queued && Time.time >= (m_messageStartTime + m_minimumTime))
        {
            SetMessage(queuedMessage, queuedTimeout, queuedMin);
        }

        if (m_minimised == true)
        {
            m_minimised = false;
            StageEventManager.Instance.DispatchEvent(this, new StageEvent(EStageEvent.PauseStart, this.gameObject, null));
        }
    }
    protected override void OnStageEvent(StageEvent stageEvent)
    {
        if (stageEvent.Type == EStageEvent.CharacterWipedout)
        {
			StateMachine.Character.GetComponent<InputHandler>().InputState = false;
			StateMachine.Character.GetComponent<PlayerController>().SetState(PlayerBehaviour.eWipeout);
            // Guards against a second wipeout screen while one is pending or showing.
            if (!IsInvoking("CreateWipeoutScreen") && m_wipeoutScreen == null)
            {
                StateMachine.HUD.SendMessage("StopTimer");
                Invoke("CreateWipeoutScreen", 1f);
                CancelMessage();
            }
        }
        else if (stageEvent.Type == EStageEvent.SkipWipeout)
        {
            // Skipping only starts the pending fade early; with no pending BeginFade it does
            // nothing.
            if (IsInvoking("BeginFade"))
            {
                CancelInvoke("BeginFade");
                BeginFade();
            }
        }
        else if (stageEvent.Type == EStageEvent.CharacterRaceFinished)
        {
            StateMachine.HUD.GetComponent<MainHUD>().SetActive(false);
        }
        else if (stageEvent.Type == EStageEvent.PauseStart)
        {
            if (m_currentMessage != null)
            {
                m_currentMessage.SetActiveRecursively(false);
            }
            StateMachine.HUD.GetComponent<MainHUD>().SetActive(false);
            m_isPaused = true;
        }
        else if (stageEvent.Type == EStageEvent.PauseFinished)
        {
            if (m_currentMessage != null)
            {
                m_currentMessage.SetActiveRecursively(true);
            }
            StateMachine.HUD.GetComponent<MainHUD>().SetActive(true);
            m_isPaused = false;
        }
    }

    private void FinalFade()
    {
        StateMachine.startFadeIn();
    }

    public override void OnFadeOutFinished()
    {
		// Fade-out after the outro scene: the end popup appears 2.5 seconds later.
		if (m_ending)
		{
            Invoke("ShowPopup", 2.5f);
		}
		else
		{
            // First fade-out: creates the HUD, marks the tutorial started, and clears the stored
            // ID before replaying it so SetMessage sees a new ID.
            if (!StateMachine.HUD)
            {
                StateMachine.CreateMainHUD();
                StateMachine.HUD.GetComponent<MainHUD>().SetTutorial();
                m_started = true;
                string message = m_currentLocID;
                m_currentLocID = null;
                SetMessage(message);
            }
            else
            {
                // Later fade-outs follow a respawn.
                StateMachine.Character.GetComponent<PlayerController>().DrippingWet();
            }
        }
    }

    private void ShowPopup()
    {
        CancelMessage(true);
        DialogueManager.DisplayPopup("TutoEnd", handlePopupClosed);
    }

    private void handlePopupClosed(bool goToFirstShow)
    {
        m_redirectToFrontEnd = true;
        m_goToFirstShow = goToFirstShow;
        StateMachine.startFadeIn();
    }

    public override void OnFadeInFinished()
    {
        // Set only by handlePopupClosed, so this branch runs after the end popup.
        if (m_redirectToFrontEnd)
        {
            if (m_goToFirstShow)
            {
                GameManager.Instance.m_isPlayAShow = true;
                GameManager.Instance.ForcedScreen = FrontendManager.ePages.ShowInfo;
                // The first show in ShowDataList becomes current, starting at its qualifier round.
                GameManager.Instance.CurrentShow = GameManager.Instance.ShowDataList[0];
                GameManager.Instance.SetCurrentLevel(GameManager.Instance.CurrentShow.m_qualifierLevelData.m_levelDataName);
                GameManager.Instance.CurrentShow.GenerateContestants();
            }
            Destroy(LevelSoundManager.Instance.gameObject);
            Application.LoadLevel("MainMenu");
            return;
        }

        // Wipeout fade-in: the respawn time is recorded for HasPlayerRespawned.
        if (m_wipeoutScreen)
        {
            m_characterCreationTime = Time.time;
            m_wipeoutScreen.SetActiveRecursively(false);
            m_wipeoutScreen = null;
        }
        if (m_ending)
        {
            PlatformerCamera platformerCamera = Camera.main.GetComponent<PlatformerCamera>();
            if (platformerCamera)
            {
                platformerCamera.animation.Stop();
                platformerCamera.enabled = false;
            }
            Camera.main.transform.position = StateMachine.CourseDescriptor.EndRaceCamera.position;
            Camera.main.transform.rotation = StateMachine.CourseDescriptor.EndRaceCamera.rotation;
            StateMachine.DestroyCharacter();

            GameObject character = StateMachine.CreateCharacterModelEnd();

			character.animation.Play("StandReady");

            Invoke("PlayOutroSound", 0.5f);
            CharacterMoodData data = character.GetComponentInChildren<CharacterMoodData>();
            // Happy_Cycle plays once before returning to StandReady, when the model has that clip.
            if (character.animation.GetClip("Happy_Cycle") != null)
            {
                character.animation.Play("Happy_Cycle");
                character.animation["Happy_Cycle"].wrapMode = WrapMode.Once;
                character.animation.PlayQueued("StandReady");
            }
            if (data)
            {
                data.SetMood(ECharacterMood.Happy, 0f);
            }
            // The camera is parented to a dummy at the end-race pose so the outro animation plays
            // relative to it.
            GameObject outroCamDummy = new GameObject("CamOutroDummy");
            outroCamDummy.transform.rotation = StateMachine.CourseDescriptor.EndRaceCamera.rotation;
            outroCamDummy.transform.position = StateMachine.CourseDescriptor.EndRaceCamera.position;
            Camera.main.transform.parent = outroCamDummy.transform;
            Camera.main.GetComponent<CameraAnimation>().PlayOutroAnim();

            StateMachine.startFadeOut();
        }
        else
        {
			// A point set through SetRestartPoint takes precedence over the default respawn.
			if (m_overrideRespawnPoint)
            {
				StateMachine.RecreateCharacter(m_overrideRespawnPoint.transform.position, m_overrideRespawnPoint.transform.rotation);
            }
            else
            {
                StateMachine.RecreateCharacter(true);
            }
			StateMachine.HUD.GetComponent<MainHUD>().SetActive(true);
            StateMachine.HUD.SendMessage("StartTimer");
            StateMachine.startFadeOut();
            StateMachine.Character.GetComponent<InputHandler>().InputState = true;

            if (StateMachine.CurrentObstacle)
            {
                StateMachine.CurrentObstacle.GetComponentInChildren<ObstacleData>().m_playedWipedOut = true;
            }
        }
    }

    public void PlayOutroSound()
    {
        LevelSoundManager.Instance.PlayOutro(true);
    }

    private void BeginFade()
    {
        StateMachine.startFadeIn();
    }

    private void OnApplicationPause()
    {
        // Skipped while already paused, so a second PauseStart is not raised.
        if (!m_isPaused)
        {
            m_minimised = true;
        }
    }
}
