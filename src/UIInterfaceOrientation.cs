/// <summary>
/// Lists screen orientations, each with a fixed integer value.
/// </summary>
public enum UIInterfaceOrientation
{
    Portrait = 1,
    PortraitUpsideDown = 2,
    /// <summary>
    /// LandscapeLeft is 4 and LandscapeRight is 3, not in declaration order.
    /// </summary>
    LandscapeLeft = 4,
    LandscapeRight = 3
}
