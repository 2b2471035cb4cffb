/*
 * Runs the end-of-round results state. OnStarted builds either the show results screen (for a
 * WipeoutZone round inside a show) or the regular results screen. It then disables the main
 * camera, destroys the course descriptor object, saves, and fades out. Unless cheat debug was
 * used, it also counts the play and sends four analytics events whose numbers are rounded down and
 * capped. The public methods swap screens or set the quit/restart flags and start a fade-in.
 * OnFadeInFinished reads those flags and the show progress to load the next round, reload the
 * level, or return to the main menu.
 */
using System.Collections.Generic;
using UnityEngine;

/// State for results screen
/// 
/// Start: Show screen with results
/// - Screen Creation
/// 
/// Back To Last Screen 
///     either wants to restart the level or quit to the main menu
/// 
public class StageStateResults : StageState
{
    /// <summary>
    /// The results screen currently shown; replaced by GoToRoundResults and DoTransition, and
    /// destroyed on fade-in.
    /// </summary>
    private GameObject m_menuScreen = null;
    /// <summary>
    /// Set by Restart: in a show, the show restarts from its qualifier; outside a show, the level
    /// reloads.
    /// </summary>
    private bool m_restart = false;
    /// <summary>
    /// Set by Retry: in a show, the current round reloads; outside a show it is not read.
    /// </summary>
    private bool m_restartRound = false;
    /// <summary>
    /// Set by GoToMainMenu and cleared by Continue; only read in show mode, where it blocks
    /// advancing to the next round.
    /// </summary>
    private bool quit = false;

	protected override void OnStarted()
	{
        LevelData level = GameManager.Instance.CurrentLevel;

        LevelSoundManager.Instance.AllowCommentary(false);
        if (GameManager.Instance.CurrentShow != null &&
            GameManager.Instance.CurrentLevel.m_type == ERoundType.WipeoutZone)
        {
            m_menuScreen = StateMachine.CreateShowResultsScreen();
            if (m_menuScreen.GetComponent<ResultsBase>())
            {
                m_menuScreen.GetComponent<ResultsBase>().ResultsState = this;
            }
        }
        else
        {
            m_menuScreen = StateMachine.CreateResultsScreen();
        }

        // Grey ambient light with equal RGB components and full alpha.
        RenderSettings.ambientLight = new Color(0.372549f, 0.372549f, 0.372549f, 1f);
        m_menuScreen.SendMessage("PlayEnterAnim");

        Camera.main.enabled = false;

        if (m_menuScreen.GetComponent<ResultsBase>())
        {
            m_menuScreen.GetComponent<ResultsBase>().ResultsState = this;
        }

        // The course descriptor's GameObject is destroyed here, so StateMachine.CourseDescriptor
        // is not available for the rest of this state.
        Destroy(StateMachine.CourseDescriptor.gameObject);

        GameManager.Instance.SaveGame();

        StateMachine.startFadeOut();

        // Cheat-debug sessions skip both the play counter and every analytics event below.
        if (!DebugInfo.s_hasUsedCheatDebug)
        {
            level.m_numTimesPlayed ++;

            // Style points are rounded down and capped
            // So the reporting doesn't get false information with a score that doesn't exist in game
            int roundPoints = GameManager.Instance.CurrentLevel.m_stylePoints;
            // Rounded down to a multiple of 50, then capped: 1234 gives 1200, and 2730 gives 2700
            // and then 2500.
            roundPoints = Mathf.Min(roundPoints - roundPoints % 50, 2500);

            // Properties are a flat list of alternating key and value strings; AddDeviceInfo
            // appends more before dispatch.
            List<string> analyticsProperties = new List<string>();

            analyticsProperties.Add("RoundId");
            analyticsProperties.Add(level.m_name);

            analyticsProperties.Add("ContestantId");
            analyticsProperties.Add(GameManager.Instance.CurrentCharacter.id);

            analyticsProperties.Add("HatId");
            analyticsProperties.Add((ItemDataBank.Instance.CurrentHat == null) ? "none" : ItemDataBank.Instance.CurrentHat.id);

            analyticsProperties.Add("GameMode");
            analyticsProperties.Add((GameManager.Instance.CurrentShow != null) ? "Play A Show" : "Play A Round");

            analyticsProperties.Add("Music");
            analyticsProperties.Add(GameManager.Instance.m_userData.m_Music.ToString());

            analyticsProperties.Add("SFX");
            analyticsProperties.Add(GameManager.Instance.m_userData.m_SFX.ToString());

            analyticsProperties.Add("IsPersonnalBest");

            // On the last knockout attempt, StageStateReplay sets m_lastTime to 0, which would
            // otherwise pass the best-time comparison, so false is reported.
            if (GameManager.Instance.CurrentShow != null
                && level.m_type == ERoundType.Knockout
                && GameManager.Instance.CurrentLevel.m_numAttempts >= GameManager.Instance.m_maxEliminatorAttempts - 1)
            {
                analyticsProperties.Add(false.ToString());
            }
            else
            {
                // A personal best needs an existing best time (above 0) and a last time strictly
                // below it.
                analyticsProperties.Add((level.m_lastTime < level.BestTime && level.BestTime > 0).ToString());
            }
            AnalyticsUtils.AddDeviceInfo(analyticsProperties);

            ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_Finished, analyticsProperties));

            // Styles analytics
            analyticsProperties = new List<string>();
            analyticsProperties.Add("StylePoints");
            // Values are prefixed with an underscore and padded to four digits: 1200 gives
            // "_1200", and 50 gives "_0050".
            analyticsProperties.Add("_" + roundPoints.ToString("0000"));
            
            // Each recorded score is rounded down and capped by its own rule: ScoreObstacleCleared
            // 980 gives 950 and then 750; ScoreBounce 437 gives 435.
            foreach (string score in StateMachine.m_recordedScore.Keys)
            {
                analyticsProperties.Add(score);

                int points = StateMachine.m_recordedScore[score];

                if (score == "ScoreObstacleCleared")
                {
                    points = Mathf.Min(750, points - points % 50);
                }
                else if (score == "ScoreDryRun")
                {
                    points = Mathf.Min(100, points - points % 50);
                }
                else if (score == "ScorePerfectRun")
                {
                    points = Mathf.Min(250, points - points % 50);
                }
                else if (score == "ScoreBounce" || score == "ScoreFold")
                {
                    points = Mathf.Min(300, points - points % 5);
                }
                else if (score == "ScoreSurvivor")
                {
                    points = Mathf.Min(50, points - points % 10);
                }
                else if (score == "ScoreImpact")
                {
                    points = Mathf.Min(250, points - points % 10);
                }
                else if (score == "ScoreFacePlant")
                {
                    points = Mathf.Min(200, points - points % 10);
                }
                else if (score == "ScoreSuperBounce")
                {
                    points = Mathf.Min(500, points - points % 10);
                }
                else
                {
                    // Any score name not listed above is rounded down to tens and capped at 100.
                    points = Mathf.Min(100, points - points % 10);
                }

                analyticsProperties.Add("_" + points.ToString("0000"));
            }
            AnalyticsUtils.AddDeviceInfo(analyticsProperties);
            ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_Finished_Score, analyticsProperties));

            // Changes on race time
            analyticsProperties = new List<string>();

            analyticsProperties.Add("RoundId");
            analyticsProperties.Add(GameManager.Instance.CurrentLevel.m_name);

            analyticsProperties.Add("RaceTime");
            // Rounded to whole seconds and capped at 240, then padded to three digits: 93.6 gives
            // "_094".
            int time = Mathf.RoundToInt(GameManager.Instance.CurrentLevel.m_lastTime);
            if (time > 240)
            {
                time = 240;
            }
            analyticsProperties.Add("_" + time.ToString("000"));
        
            analyticsProperties.Add("Wipeouts");
            // Wipeout count capped at 51; play count below capped at 50.
            analyticsProperties.Add(Mathf.Min(StateMachine.m_numWipedout, 51).ToString());

            analyticsProperties.Add("ContestantId");
            analyticsProperties.Add(GameManager.Instance.CurrentCharacter.id);
        
            analyticsProperties.Add("HatId");
            analyticsProperties.Add((ItemDataBank.Instance.CurrentHat == null) ? "none" : ItemDataBank.Instance.CurrentHat.id);
        
            analyticsProperties.Add("TimesPlayed");
            analyticsProperties.Add(Mathf.Min(50, level.m_numTimesPlayed).ToString());
            
            analyticsProperties.Add("GameMode");
            analyticsProperties.Add((GameManager.Instance.CurrentShow != null) ? "Play A Show" : "Play A Round");

            analyticsProperties.Add("IsPersonnalBest");

            if (GameManager.Instance.CurrentShow != null
                && level.m_type == ERoundType.Knockout
                && GameManager.Instance.CurrentLevel.m_numAttempts >= GameManager.Instance.m_maxEliminatorAttempts - 1)
            {
                analyticsProperties.Add(false.ToString());
            }
            else
            {
                analyticsProperties.Add((level.m_lastTime < level.BestTime && level.BestTime > 0).ToString());
            }

            AnalyticsUtils.AddDeviceInfo(analyticsProperties);
            ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_Specific_Finished, analyticsProperties));

            // Styles points details
            analyticsProperties = new List<string>();

            analyticsProperties.Add("RoundId");
            analyticsProperties.Add(GameManager.Instance.CurrentLevel.m_name);

            analyticsProperties.Add("StylePoints");
            analyticsProperties.Add("_" + roundPoints.ToString("0000"));

            foreach (string score in StateMachine.m_recordedScore.Keys)
            {
                analyticsProperties.Add(score);

                int points = StateMachine.m_recordedScore[score];

                if (score == "ScoreObstacleCleared")
                {
                    points = Mathf.Min(750, points - points % 50);
                }
                else if (score == "ScoreDryRun")
                {
                    points = Mathf.Min(100, points - points % 50);
                }
                else if (score == "ScorePerfectRun")
                {
                    points = Mathf.Min(250, points - points % 50);
                }
                else if (score == "ScoreBounce" || score == "ScoreFold")
                {
                    points = Mathf.Min(300, points - points % 5);
                }
                else if (score == "ScoreSurvivor")
                {
                    points = Mathf.Min(50, points - points % 10);
                }
                else if (score == "ScoreImpact")
                {
                    points = Mathf.Min(250, points - points % 10);
                }
                else if (score == "ScoreFacePlant")
                {
                    points = Mathf.Min(200, points - points % 10);
                }
                else if (score == "ScoreSuperBounce")
                {
                    points = Mathf.Min(500, points - points % 10);
                }
                else
                {
                    points = Mathf.Min(100, points - points % 10);
                }

                analyticsProperties.Add("_" + points.ToString("0000"));
            }
            AnalyticsUtils.AddDeviceInfo(analyticsProperties);
            ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_Specific_Finished_Score, analyticsProperties));
        }
	}
	
    protected override void OnUpdate()
    {

    }

    protected override void OnExit()
	{
        
    }

    protected override void OnStageEvent(StageEvent stageEvent)
    {

    }

    /// <summary>
    /// Does nothing unless the screen has a ResultsBase, in which case that component handles
    /// leaving it.
    /// </summary>
    public void GoToShowResults()
    {
        if (m_menuScreen.GetComponent<ResultsBase>())
        {
            // If the results screen is a show type, go to next round
            m_menuScreen.GetComponent<ResultsBase>().ExitScreen();
        }
    }

    public void GoToRoundResults(float time)
    {
        // Invoked by method name after time seconds, so renaming _goToRoundResults breaks this
        // call.
        Invoke("_goToRoundResults", time);
    }

    /// <summary>
    /// Swaps the current screen for the regular round results, re-enables the UI manager, and plays
    /// the enter animation.
    /// </summary>
    void _goToRoundResults()
    {
        if (m_menuScreen != null)
        {
            Destroy(m_menuScreen);
        }

        m_menuScreen = StateMachine.CreateResultsScreen();
        UIManager.instance.enabled = true;

        if (m_menuScreen.GetComponent<ResultsBase>())
        {
            m_menuScreen.GetComponent<ResultsBase>().ResultsState = this;
        }
        m_menuScreen.SendMessage("PlayEnterAnim");
    }

    public void DoTransition()
    {
        if (m_menuScreen != null)
        {
            Destroy(m_menuScreen);
        }

        // Swaps to the show results screen; unlike _goToRoundResults, no enter animation is sent.
        m_menuScreen = StateMachine.CreateShowResultsScreen();
        UIManager.instance.enabled = true;

        if (m_menuScreen.GetComponent<ResultsBase>())
        {
            m_menuScreen.GetComponent<ResultsBase>().ResultsState = this;
        }
    }

	/// OnEvent Handler - Back To Last Screen, Continue (same as Quit Level)
	public void Continue()
    {
        quit = false;
        StateMachine.startFadeIn();
    }

    /// <summary>
    /// Sets quit so that, in a show, the next-round branch is skipped.
    /// </summary>
    public void GoToMainMenu()
    {
        quit = true;
        StateMachine.startFadeIn();
    }

    /// OnEvent Handler - Back To Last Screen, Restart
    public void Restart()
    {
        StateMachine.startFadeIn();
        m_restart = true;
    }

    public void Retry()
    {
        StateMachine.startFadeIn();
        m_restartRound = true;
    }

    public override void OnFadeInFinished()
    {
        if (m_menuScreen)
            Destroy(m_menuScreen);

        // Attempts reset on every exit from results, whichever branch runs.
        GameManager.Instance.CurrentLevel.m_numAttempts = 0;

        // Play a Show
        if (GameManager.Instance.CurrentShow != null)
        {
            // Advancing needs quit unset, a next round in the show, and a successful round.
            if (!quit
                && GameManager.Instance.HasCurrentShowNextRound
                && StateMachine.m_showRoundSuccess)
            {
                GameManager.Instance.SetNextRoundShow();

                // Code below still runs after LoadLevel, and it reads CurrentLevel as left by
                // SetNextRoundShow.
                Application.LoadLevel(Application.loadedLevelName);

                if (GameManager.Instance.CurrentLevel.m_type == ERoundType.WipeoutZone)
                {
                    AchievementManager.Instance.UpdateProgress("qualified", 1);
                }
            }
            else if (m_restart || m_restartRound)
            {
                // If both flags are set, m_restartRound wins and the current round reloads without
                // resetting the show.
                if (!m_restartRound)
                {
                    GameManager.Instance.SetCurrentLevel(GameManager.Instance.CurrentShow.m_qualifierLevelData.m_levelDataName);
                    GameManager.Instance.CurrentShow.GenerateContestants();
                }
                Application.LoadLevel(Application.loadedLevelName);
            }
            else
            {
                // Leaving the show clears it and opens the PlayAShow page of the main menu.
                GameManager.Instance.CurrentShow = null;
                Destroy(LevelSoundManager.Instance.gameObject);
                GameManager.Instance.ForcedScreen = FrontendManager.ePages.PlayAShow;
                Application.LoadLevel("MainMenu");
            }
        }
        // Not Playing a show
        else
        {
            // Outside a show only m_restart is read; Retry and Continue both lead to the main
            // menu.
            if (m_restart)
            {
                Application.LoadLevel(Application.loadedLevelName);
            }
            else
            {
                // A RoundInfo page already requested is kept; any other forced screen is replaced
                // by PlayARound.
                if (GameManager.Instance.ForcedScreen != FrontendManager.ePages.RoundInfo)
                {
                    GameManager.Instance.ForcedScreen = FrontendManager.ePages.PlayARound;
                }

                GameManager.Instance.CurrentShow = null;
                Destroy(LevelSoundManager.Instance.gameObject);
                Application.LoadLevel("MainMenu");
            }
        }
    }
}
