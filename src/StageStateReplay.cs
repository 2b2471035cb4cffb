/*
 * Plays the wipeout replay and then hands control back to racing, to the outro or to a level
 * reload. OnStarted turns off the three scoring components, starts either a stored or a live
 * replay, sets up the replay camera, HUD and sound, and runs time at half speed. A skip key or a
 * CharacterWipedout/SkipReplay event starts a fade-in, and OnFadeInFinished cleans up before
 * choosing the next step. m_replayStopped lets OnFadeOutFinished tell the first fade-out (show the
 * instructions popup) from the one after cleanup (resume racing). RecoverFromWipeout skips the
 * fades and returns straight to StageStateRacing with a camera blend.
 */
using UnityEngine;

/// State where the game shows the replay
/// 
/// Start: The replay search is initilized
/// - Creation of the replay camera
/// 
/// Update: Monitors the current state of the replay\n
/// - Replay Starting
/// - Replay Ended
/// 
public class StageStateReplay : StageState
{
    private DebugInfo m_debugInfo;
    private GameObject m_replayHUD;
    /// <summary>
    /// Set only by CleanReplay; OnFadeOutFinished reads it to tell the fade-out after cleanup from
    /// the one that opens the replay.
    /// </summary>
    private bool m_replayStopped = false;
    private Replay m_replay;

	protected override void OnStarted()
	{
        StateMachine.Character.GetComponent<ImpactScores>().enabled = false;
        StateMachine.Character.GetComponent<SpinScores>().enabled = false;
        StateMachine.Character.GetComponent<TimingScores>().enabled = false;

        // Cached so that OnFadeInFinished can end the replay on non-Knockout courses.
        m_replay = StateMachine.Character.GetComponent<Replay>();

        bool needToCancelReplay = false;

        if (GameManager.Instance.LoadingReplay == true)
        {
            // When a stored replay is requested, its availability is passed to GameManager; if
            // none is available, the skip is raised only at the end of OnStarted, after the
            // camera, HUD and fade are set up.
            bool replayAvailable = m_replay.StartReplayLoad();
            GameManager.Instance.OnReplayLoaded(replayAvailable);
            if (replayAvailable == false)
            {
                needToCancelReplay = true;
            }
        }
        else
        {
            m_replay.StartReplay();
        }

		Camera.main.GetComponent<CameraController>().SetTarget(StateMachine.Character.GetComponent<PlayerController>().CameraRoot);
        StateMachine.CreateReplayCamera();
        LevelSoundManager.Instance.StartWipeoutMode();

        m_replayHUD = StateMachine.CreateReplayScreen();

		StateMachine.startFadeOut();

        m_debugInfo = FindObjectOfType(typeof(DebugInfo)) as DebugInfo;
        // Replay runs at half speed; 0 while the instructions popup is open, and back to 1 in
        // OnExit, OnFadeInFinished and the skip path.
        m_debugInfo.gameTimeScale = 0.5f;

        CharacterMoodData data = m_replay.GetComponentInChildren<CharacterMoodData>();

        if (data != null) 
        {
            if (data.m_currentHat != null)
            {
                if (data.m_currentHat.GetComponentsInChildren<ParticleSystem>() != null)
                {
                    // Stops and clears each particle system under the current hat, which also
                    // removes particles already emitted.
                    foreach(ParticleSystem system in data.m_currentHat.GetComponentsInChildren<ParticleSystem>())
                    {
                        system.Stop();
                        system.Clear();
                    }
                }
            }
        }

       

        if (needToCancelReplay == true)
        {
            OnStageEvent(new StageEvent(EStageEvent.SkipReplay, null, null));
        }
	}

    protected override void OnUpdate()
    {
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            OnStageEvent(new StageEvent(EStageEvent.SkipReplay, null, null));
        }
    }

    protected override void OnStageEvent(StageEvent stageEvent)
    {
        switch (stageEvent.Type)
        {
            case EStageEvent.CharacterWipedout:
            case EStageEvent.SkipReplay:
                // When a stored replay is being loaded, CharacterWipedout and SkipReplay do
                // nothing here.
                if (GameManager.Instance.LoadingReplay == false)
                {
                    // This sets the DebugInfo on the state machine's object, not the one found in
                    // OnStarted.
                    StateMachine.GetComponent<DebugInfo>().gameTimeScale = 1f;
                    StateMachine.startFadeIn();
                }
                break;
            case EStageEvent.RecoverFromWipeout:
                {
                    StateMachine.Character.GetComponent<ImpactScores>().enabled = true;
                    StateMachine.Character.GetComponent<SpinScores>().enabled = true;
                    StateMachine.Character.GetComponent<TimingScores>().enabled = true;

                    Camera camera = Camera.main;

                    // Camera pose is taken before cleanup and the state change so the platformer
                    // camera can blend from where the replay view was.
                    Vector3 position = camera.transform.position;
                    Quaternion rotation = camera.transform.rotation;

                    // false keeps the current character instead of recreating it, unlike the
                    // fade-in path.
                    CleanReplay(false);

                    StateMachine.cancelFade();
                    StateMachine.ChangeState<StageStateRacing>();

                    StateMachine.WipeoutFinishedEvent();
					
					PlatformerCamera platformerCamera = Camera.main.GetComponent<PlatformerCamera>();
					platformerCamera.SetTarget(StateMachine.Character.GetComponent<PlatformCharacter>());
					platformerCamera.SetBlendFrom(position, rotation);
                    break;
                }
        }
    }

    protected override void OnExit()
	{
        m_debugInfo.gameTimeScale = 1f;
    }

    private void CleanReplay(bool recreateCharacter = true)
    {
        StateMachine.CancelReplayCamera();
        if (recreateCharacter)
        {
            StateMachine.RecreateCharacter(true);
        }
        m_replayStopped = true;
        LevelSoundManager.Instance.EndWipeoutMode();
        Destroy(m_replayHUD);
        UIManager.instance.ReplaceCamera(0, Camera.main);
        StateMachine.HUD.GetComponent<MainHUD>().SetActive(true);

        StateMachine.HUD.GetComponent<MainHUD>().ClearScoreNumbers();
    }

    public override void OnFadeInFinished()
    {
        m_debugInfo.gameTimeScale = 1f;
        CleanReplay();

        StageEventManager.Instance.DispatchEvent(this, new StageEvent(EStageEvent.ReplayFinished, null, null));


        if (StateMachine.CourseDescriptor.CourseType == ECourseType.Knockout)
        {
            // Example with m_maxEliminatorAttempts of 3: attempts 0 and 1 are incremented and the
            // level reloads; at 2 the last time is zeroed and the outro starts.
            if (GameManager.Instance.CurrentLevel.m_numAttempts >= GameManager.Instance.m_maxEliminatorAttempts - 1)
            {
                GameManager.Instance.CurrentLevel.m_lastTime = 0;
                StateMachine.ChangeState<StageStateOutro>();
            }
            else
            {
                GameManager.Instance.CurrentLevel.m_numAttempts++;
                Application.LoadLevel(Application.loadedLevelName);
            }
        }
        else
        {
            // Unity object check; ends the replay only if the Replay component still exists.
            if (m_replay)
            {
                m_replay.EndReplay(false);
            }

            if (StateMachine.CourseDescriptor.CourseType == ECourseType.Qualifier2 ||
               StateMachine.CourseDescriptor.CourseType == ECourseType.WipeoutZone)
            {
                StateMachine.RecreateCurrentObstacle();
            }

            if (StateMachine.CurrentObstacle)
            {
                StateMachine.CurrentObstacle.GetComponentInChildren<ObstacleData>().m_playedWipedOut = true;
            }

            StateMachine.startFadeOut();
        }
    }

    public override void OnFadeOutFinished()
    {
        // True only after CleanReplay, that is, on the fade-out started from OnFadeInFinished.
        if (m_replayStopped)
        {
            StateMachine.ChangeState<StageStateRacing>();
            StateMachine.WipeoutFinishedEvent();
            StateMachine.Character.GetComponent<PlayerController>().DrippingWet();
        }
        else
        {
            // First fade-out: if the popup is shown, the replay, the independent clock and game
            // time are frozen until PopupClosed restores them.
            if (DialogueManager.DisplayPopup("ReplayIntructions", PopupClosed))
            {
                Replay.Playing = false;
                IndependantClock.Pause();

                m_debugInfo.gameTimeScale = 0f;
            }
        }
    }

    private void PopupClosed(bool val)
    {
        // Undoes the freeze from OnFadeOutFinished and returns to half speed.
        IndependantClock.Start();
        Replay.Playing = true;

        m_debugInfo.gameTimeScale = 0.5f;
    }
}
