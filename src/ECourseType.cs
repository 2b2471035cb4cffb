/// <summary>
/// The course's game play, named by the Course element of the course XML; it decides where the
/// character respawns and whether an obstacle is rebuilt or may be skipped.
/// </summary>
public enum ECourseType
{
    Qualifier,
    Qualifier2,
    RoundTwo,
    Knockout,
    WipeoutZone,
    StartFromBeginning
}
