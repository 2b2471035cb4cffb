/// <summary>
/// What a hat's power does; the player's controller carries it out when told.
/// </summary>
public enum PowerupType
{
    eSlowTime,
    eSpeedBoost,
    eHighJump,
    eQuickRun,
    eFloat,
    eGhost,
    eFastRecovery,
    eImpactPointBoost,
    eAirPointBoost
}
