/// <summary>
/// The contestant's face. Replays store it as its number, so the order is fixed.
/// </summary>
public enum ECharacterMood
{
    Normal,
    Happy,
    Pain
}
