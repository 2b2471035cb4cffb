/*
 * Runs the stage after the character wipes out. It records the wipeout in counters, the replay,
 * the stats and an analytics event, then disables input. After one second it shows the wipeout
 * screen, whose clip length times the fade and a random commentary. When the fade-in finishes, a
 * normal wipeout moves to the replay. A skipped one either restarts the attempt on knockout
 * courses or rebuilds the character, fades out and resumes racing. A skip comes from a SkipWipeout
 * event or from Enter/Return, and it brings forward any pending screen creation and fade.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StageStateWipedout : StageState
{
    /// <summary>
    /// Chooses between the branches in OnFadeInFinished and OnFadeOutFinished.
    /// </summary>
    private bool m_isSkipping;
    private bool gotoReplay;
    private GameObject m_wipeoutScreen;

    public StageStateWipedout()
        : base()
    {
    }

    protected override void OnStarted() 
    {
        ++StateMachine.m_numWipedout;
        StateMachine.m_hasCharacterWipedout = true;

        StateMachine.Character.GetComponent<InputHandler>().InputState = false;
        StateMachine.Character.GetComponent<PlayerController>().SetState(PlayerBehaviour.eWipeout);
        StateMachine.Character.GetComponent<Replay>().RegisterWipeout();
        StatsManager.Instance.wipeouts++;


        // The analytics event is sent only when there is a current obstacle, with its parameters
        // as name and value pairs.
        if(StateMachine.CurrentObstacle != null)
        {
            List<string> parameters = new List<string>();
            parameters.Add("RoundId");
            parameters.Add(GameManager.Instance.CurrentLevel.m_name);
            parameters.Add("ObstacleId");
            parameters.Add(StateMachine.CurrentObstacle.GetComponentInChildren<ObstacleData>().name);

            ApplicationEventManager.Instance.DispatchEvent(new AppEvent(AppEvent.Type.PAR_Wipeout, parameters));

        }
        
        Invoke("CreateWipeoutScreen", 1.0f);

        // Pausing is allowed only in the second before the wipeout screen appears, and
        // CreateWipeoutScreen turns it off again.
        AllowPause = true;
    }

    protected override void OnExit() 
    {
    }

    private void CreateWipeoutScreen()
    {
        AllowPause = false;

        if(StateMachine.IsDisplayingPause)
        {
            StageEventManager.Instance.DispatchEvent(this, new StageEvent(EStageEvent.PauseFinished, null, null));
        }

        StateMachine.HUD.GetComponent<MainHUD>().SetActive(false);

        m_wipeoutScreen = StateMachine.CreateWipeoutScreen();

        // For example, a 3-second clip starts the fade at 3 s and plays the commentary at some
        // random time between 0 and 3 s.
        Invoke("BeginFade", m_wipeoutScreen.animation.clip.length);
        Invoke("WipeoutCommentary", UnityEngine.Random.Range(0.0f, m_wipeoutScreen.animation.clip.length));
    }

    protected override void OnUpdate() 
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.KeypadEnter) || UnityEngine.Input.GetKeyDown(KeyCode.Return))
        {
            OnStageEvent(new StageEvent(EStageEvent.SkipWipeout, null, null));
        }
    }

    protected override void OnStageEvent(StageEvent stageEvent) 
    {
        switch(stageEvent.Type)
        {
        case EStageEvent.SkipWipeout:
            m_isSkipping = true;

            // Only steps that are still pending are forced. A screen created here invokes
            // BeginFade, which the next check then cancels and runs at once, so a skip during the
            // first second performs both steps immediately.
            if(IsInvoking("CreateWipeoutScreen"))
            {
                CancelInvoke("CreateWipeoutScreen");
                CreateWipeoutScreen();
            }

            if(IsInvoking("BeginFade"))
            {
                CancelInvoke("BeginFade");
                BeginFade();
            }
            break;

        case EStageEvent.PauseStart:
            StateMachine.HUD.GetComponent<MainHUD>().SetActive(false);
            break;

        case EStageEvent.PauseFinished:
            // The HUD comes back after a pause only while AllowPause holds, that is, before the
            // wipeout screen appears.
            if(AllowPause)
            {
                StateMachine.HUD.GetComponent<MainHUD>().SetActive(true);
            }
            break;
        }
    }

    private void BeginFade()
    {
        StateMachine.startFadeIn();
    }

    public override void OnFadeInFinished()
    {
        m_wipeoutScreen.SetActiveRecursively(false);

        UIManager.instance.ReplaceCamera(0, Camera.main);

        if(m_isSkipping)
        {
            if(StateMachine.CourseDescriptor.CourseType == ECourseType.Knockout)
            {
                // With m_maxEliminatorAttempts 3, m_numAttempts 2 goes to the outro with
                // m_lastTime 0. m_numAttempts 1 becomes 2 and the level reloads.
                if(GameManager.Instance.CurrentLevel.m_numAttempts >= GameManager.Instance.m_maxEliminatorAttempts - 1)
                {
                    GameManager.Instance.CurrentLevel.m_lastTime = 0.0f;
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
                // The obstacle is rebuilt only on Qualifier2 and WipeoutZone courses; other
                // courses only recreate the character.
                if(ECourseType.Qualifier2 == StateMachine.CourseDescriptor.CourseType ||
                    ECourseType.WipeoutZone == StateMachine.CourseDescriptor.CourseType )
                {
                    StateMachine.RecreateCurrentObstacle();
                }

                StateMachine.RecreateCharacter(true);
                StateMachine.HUD.GetComponent<MainHUD>().SetActive(true);

                StateMachine.startFadeOut();
            }
        }
        else
        {
            StateMachine.ChangeState<StageStateReplay>();
        }

        // Runs after every branch, including after the state change calls.
        if(StateMachine.CurrentObstacle != null)
        {
            StateMachine.CurrentObstacle.GetComponentInChildren<ObstacleData>().m_playedWipedOut = true;
        }
    }

    public override void OnFadeOutFinished()
    {
        // Only the skipped, non-knockout path reaches this fade-out, where it returns to racing
        // and then signals that the wipeout has finished.
        if(m_isSkipping)
        {
            StateMachine.ChangeState<StageStateRacing>();
            StateMachine.WipeoutFinishedEvent();
            StateMachine.Character.GetComponent<PlayerController>().DrippingWet();
        }
    }

    private void WipeoutCommentary()
    {
        LevelSoundManager.Instance.PlayImpactCommentary();
    }
 
}
