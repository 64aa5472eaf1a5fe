/// <summary>
/// What the current rewarded ad gives. The names are sent to analytics.
/// </summary>
public enum RewardType
{
    None,
    Revive,
    X2orbe
}
