using UnityEngine;

/// <summary>
/// The race itself: input on, the HUD up with its timer running, pause allowed, and the skip
/// button offered where the current obstacle allows it. A wipeout stops the timer and hands over
/// to StageStateWipedout; a skipped obstacle costs the time penalty and puts the character at the
/// next one; the finish stops the timer, keeps the time and goes to the outro.
/// </summary>
public class StageStateRacing : StageState
{
    protected override void OnStarted()
    {
        AllowPause = true;

        StateMachine.Character.GetComponent<InputHandler>().InputState = true;
        MainHUD hud = StateMachine.HUD.GetComponent<MainHUD>();
        hud.SetActive(true);
        hud.StartTimer();

        StateMachine.CheckSkippableObstacle();
    }

    protected override void OnUpdate()
    {
    }

    protected override void OnExit()
    {
    }

    protected override void OnStageEvent(StageEvent stageEvent)
    {
        MainHUD hud = StateMachine.HUD.GetComponent<MainHUD>();
        switch (stageEvent.Type)
        {
        case EStageEvent.CharacterWipedout:
            hud.StopTimer();
            StateMachine.ChangeState<StageStateWipedout>();
            break;

        case EStageEvent.SkipObstacle:
            // The HUD hides its last penalty splash once the skip event has gone round, so the
            // penalty (and its splash) is added after that.
            Invoke("AddTimePenalty", 0f);
            StateMachine.CourseDescriptor.GoToNextObstacle();
            StateMachine.DestroySkippableObstacle();
            break;

        case EStageEvent.CharacterRaceFinished:
            hud.StopTimer();
            GameManager.Instance.CurrentLevel.m_lastTime = hud.RaceTime;
            StateMachine.Character.GetComponent<TimingScores>().FinishProgressScore();
            StateMachine.Character.GetComponent<InputHandler>().InputState = false;
            StateMachine.ChangeState<StageStateOutro>();
            break;

        case EStageEvent.PauseStart:
            hud.SetActive(false);
            break;

        case EStageEvent.PauseFinished:
            hud.SetActive(true);
            break;
        }
    }

    private void AddTimePenalty()
    {
        StateMachine.AddTimePenalty();
    }
}
