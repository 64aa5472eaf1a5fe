/// <summary>
/// Kinds of ad; only Reward ads are checked by analytics before showing.
/// </summary>
public enum AdsType
{
    Banner,
    Interstitial,
    Reward
}
