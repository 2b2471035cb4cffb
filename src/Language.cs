/// <summary>
/// The game's text by key. No table of translated text ships with the game, so a key reads as
/// itself; callers that pass a sentence get it back as it is.
/// </summary>
public static class Language
{
    public static string Get(string key)
    {
        return key;
    }
}
