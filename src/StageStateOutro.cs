using UnityEngine;

/// <summary>
/// The race's end, finished or out of attempts. On a faded screen the character gives way to its
/// end model under the outro camera, with the end banner, the outro music and the show round's
/// result; the screen fades in, and once the banner has played (or "next" is pressed on the skip
/// screen) it fades out to StageStateResults.
/// </summary>
public class StageStateOutro : StageState
{
    private GameObject m_endBanner;
    private bool m_leaving;

    protected override void OnStarted()
    {
        StateMachine.HUD.GetComponent<MainHUD>().SetActive(false);

        // From a wipeout that used the last attempt the screen is already faded.
        if (StateMachine.IsScreenFaded)
        {
            ShowEnd();
        }
        else
        {
            StateMachine.startFadeIn();
        }
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnExit()
    {
    }

    public override void OnFadeInFinished()
    {
        if (m_leaving)
        {
            StateMachine.DestroySkipIntro();
            Destroy(m_endBanner);
            StateMachine.ChangeState<StageStateResults>();
        }
        else
        {
            ShowEnd();
        }
    }

    /// <summary>
    /// In a show the round is won by qualifying; otherwise by finishing (a last time of 0 means
    /// the round was not finished).
    /// </summary>
    private void ShowEnd()
    {
        LevelData level = GameManager.Instance.CurrentLevel;
        bool success = level.m_lastTime > 0.0f;
        if (GameManager.Instance.CurrentShow != null)
        {
            GameManager.Instance.CurrentShow.GetPlayerRankForRound(level.m_lastTime, level.m_type, ref success);
        }
        StateMachine.m_showRoundSuccess = success;

        PlatformerCamera platformerCamera = Camera.main.GetComponent<PlatformerCamera>();
        platformerCamera.animation.Stop();
        platformerCamera.enabled = false;
        Camera.main.transform.position = StateMachine.CourseDescriptor.EndRaceCamera.position;
        Camera.main.transform.rotation = StateMachine.CourseDescriptor.EndRaceCamera.rotation;

        if (StateMachine.Character)
        {
            StateMachine.DestroyCharacter();
        }
        GameObject character = StateMachine.CreateCharacterModelEnd();
        character.animation.Play("StandReady");
        if (success)
        {
            if (character.animation.GetClip("Happy_Cycle") != null)
            {
                character.animation.Play("Happy_Cycle");
                character.animation["Happy_Cycle"].wrapMode = WrapMode.Once;
                character.animation.PlayQueued("StandReady");
            }
            CharacterMoodData data = character.GetComponentInChildren<CharacterMoodData>();
            if (data)
            {
                data.SetMood(ECharacterMood.Happy, 0f);
            }
        }

        // The outro move plays relative to a dummy at the end-race camera pose.
        GameObject outroCamDummy = new GameObject("CamOutroDummy");
        outroCamDummy.transform.rotation = StateMachine.CourseDescriptor.EndRaceCamera.rotation;
        outroCamDummy.transform.position = StateMachine.CourseDescriptor.EndRaceCamera.position;
        Camera.main.transform.parent = outroCamDummy.transform;
        Camera.main.GetComponent<CameraAnimation>().PlayOutroAnim();

        m_endBanner = StateMachine.CreateEndBanner();
        StateMachine.CreateSkipIntro().BroadcastMessage("OnShowEnd", SendMessageOptions.DontRequireReceiver);

        LevelSoundManager.Instance.PlayOutro(success);
        if (success)
        {
            LevelSoundManager.Instance.PlayWinCommentary();
        }
        else
        {
            LevelSoundManager.Instance.PlayLoseCommentary();
        }

        StateMachine.startFadeOut();
    }

    public override void OnFadeOutFinished()
    {
        Invoke("Leave", m_endBanner.animation.clip.length);
    }

    protected override void OnStageEvent(StageEvent stageEvent)
    {
        if (stageEvent.Type == EStageEvent.SkipIntro && IsInvoking("Leave"))
        {
            CancelInvoke("Leave");
            Leave();
        }
    }

    private void Leave()
    {
        m_leaving = true;
        StateMachine.startFadeIn();
    }
}
