/// <summary>
/// The player's states, one StateBehaviour each. PlayerController sizes its table from the last
/// value and the tutorial keeps them in a 32-bit mask, so they stay in order, from 0 and below 32.
/// </summary>
public enum PlayerBehaviour
{
    eIdle,
    eWalk,
    eJog,
    eRun,
    eRunEnd,
    eBacktrack,
    eCrouch,
    eHudSlide,
    eIdleJumpStart,
    eIdleJumpForward,
    eJogJumpStart,
    eRunningJumpStart,
    eEagleJumpStart,
    eDiveJogStart,
    eDiveJumpStart,
    eAirborne,
    eGlide,
    eFalling,
    eJumpLand,
    eWipeout,
    eGetup,
    eInvalid
}
