using UnityEngine;

/// <summary>
/// Race times as the game shows them: minutes, seconds and hundredths ("1:05:42").
/// </summary>
public static class TimeUtils
{
    /// <summary>
    /// Shown in place of a time where there is none.
    /// </summary>
    public const string NoTimeString = "- - : - - : - -";

    /// <summary>
    /// The hundredths are rounded to the nearest, as the medal checks round them; with round off
    /// they are cut off.
    /// </summary>
    public static string GetTimeString(float seconds, bool round = true)
    {
        int hundredths = round ? Mathf.RoundToInt(seconds * 100f) : Mathf.FloorToInt(seconds * 100f);
        return string.Format("{0}:{1:00}:{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
    }
}
