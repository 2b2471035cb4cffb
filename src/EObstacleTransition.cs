/// <summary>
/// The piece that joins two obstacles of different heights, named by the Transition elements of
/// the course XML.
/// </summary>
public enum EObstacleTransition
{
    Flat,
    Up,
    Down
}
