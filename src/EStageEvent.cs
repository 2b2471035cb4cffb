/// <summary>
/// What a stage event reports; StageEventTrigger, the HUD and the screens raise them, and the
/// stage state machine and its current state react.
/// </summary>
public enum EStageEvent
{
    CharacterObstacleEntered,
    CharacterObstacleFinished,
    CharacterRaceFinished,
    CharacterWipedout,
    SkipWipeout,
    SkipReplay,
    SkipObstacle,
    SkipIntro,
    RecoverFromWipeout,
    ReplayStartControl,
    ReplayStartEdit,
    ReplayScreenshotTaken,
    ReplayFinished,
    PauseStart,
    PauseFinished
}
