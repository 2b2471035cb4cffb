using UnityEngine;

/// <summary>
/// The rounds of a show, in show order. The first three number 0 to 2: shows list their rounds
/// and round prices are kept in that order.
/// </summary>
public enum ERoundType
{
    Qualifiers = 0,
    Knockout = 1,
    WipeoutZone = 2,
    Tutorial
}

public static class RoundType
{
    /// <summary>
    /// The round's name as the player reads it; the tutorial has none.
    /// </summary>
    public static string FromEnum(ERoundType type)
    {
        switch (type)
        {
            case ERoundType.Qualifiers:
                return Language.Get("ROUND_TYPE_QUALIFIER");
            case ERoundType.Knockout:
                return Language.Get("ROUND_TYPE_ELIMINATOR");
            case ERoundType.WipeoutZone:
                return Language.Get("ROUND_TYPE_WIPEOUTZONE");
            default:
                return "";
        }
    }
}
