using UnityEngine;

/// <summary>
/// The race's opening. The HUD is built hidden with its timer stopped, the character stands at the
/// start with its input off and the cameras on it, and the skip-intro screen is up while the screen
/// fades in. Then the countdown plays, and the race starts when it ends or the intro is skipped.
/// The round's style points start again from zero.
/// </summary>
public class StageStateIntro : StageState
{
    private GameObject m_countdown;

    protected override void OnStarted()
    {
        GameManager.Instance.CurrentLevel.m_stylePoints = 0;
        StateMachine.CreateMainHUD();
        MainHUD hud = StateMachine.HUD.GetComponent<MainHUD>();
        hud.SetActive(false);
        hud.StopTimer();

        GameObject character = StateMachine.CreateCharacter();
        character.GetComponent<InputHandler>().InputState = false;
        Camera.main.GetComponent<CameraController>().SetTarget(character.GetComponent<PlayerController>().CameraRoot);
        PlatformerCamera platformerCamera = Camera.main.GetComponent<PlatformerCamera>();
        platformerCamera.enabled = true;
        platformerCamera.SetTarget(character.GetComponent<PlatformCharacter>());

        StateMachine.CreateSkipIntro().BroadcastMessage("OnShowStart", SendMessageOptions.DontRequireReceiver);
        LevelSoundManager.Instance.PlayIntroCommentary();

        StateMachine.startFadeOut();
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnExit()
    {
        if (m_countdown != null)
        {
            Destroy(m_countdown);
        }
    }

    public override void OnFadeOutFinished()
    {
        m_countdown = StateMachine.CreateCountdown();
        Invoke("StartRace", m_countdown.animation.clip.length);
    }

    protected override void OnStageEvent(StageEvent stageEvent)
    {
        if (stageEvent.Type == EStageEvent.SkipIntro)
        {
            CancelInvoke("StartRace");
            StartRace();
        }
    }

    private void StartRace()
    {
        StateMachine.DestroySkipIntro();
        StateMachine.ChangeState<StageStateRacing>();
        StateMachine.RaceBeginEvent();
    }
}
