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
    /// The round's name as the player reads it (RoundInfo's subtitle line); the tutorial has none.
    /// </summary>
    public static string FromEnum(ERoundType type)
    {
        LevelData level = new LevelData();
        level.m_type = type;
        return RoundInfo.GetRoundTypeString(level);
    }
}
