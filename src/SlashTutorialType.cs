/// <summary>
/// The slash tutorial an enemy drives; None, the default, is an ordinary enemy.
/// </summary>
public enum SlashTutorialType
{
    None,
    Slash,
    LongDistance
}
