/// <summary>
/// The game's texts are keyed by their English wording. English is the only language, so a key is its
/// own text.
/// </summary>
public static class LocalizedText
{
    public static string GetLocalizedText(string key)
    {
        return key;
    }
}
