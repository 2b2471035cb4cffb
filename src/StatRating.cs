/// <summary>
/// How a character rates in one of its stats (speed, agility, stamina).
/// </summary>
public enum StatRating
{
    Low,
    Medium,
    High
}
