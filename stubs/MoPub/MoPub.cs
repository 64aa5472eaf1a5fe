// Stand-in for the MoPub ads SDK: a request loads a moment later, a show plays the ad and raises its events; no consent dialog is needed.
using System;
using System.Collections.Generic;
using Services;

public class MoPubBase
{
    public enum RewardedNetwork { Facebook, IronSource, Unity, AppLovin }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public RewardedNetwork[] NetworksToInit;
    }

    public static class Consent
    {
        public enum Status { Unknown, Denied, PotentialWhitelist, Consented }
    }

    public class Reward
    {
        public string Label;
        public int Amount;
    }
}

public class MoPubAndroid : MoPubBase
{
    static readonly HashSet<string> loaded = new HashSet<string>();
    const float LoadTime = 0.5f, AdTime = 1f;

    public static bool ShouldShowConsentDialog => false;

    /// <summary>
    /// OnSdkInitializedEvent is raised before this call returns, unlike the real SDK, which
    /// initialises in the background and raises it later.
    /// </summary>
    public static void InitializeSdk(SdkConfiguration config)
    {
        Console.WriteLine("MoPub: SDK initialised");
        MoPubManager.Raise(MoPubManager.OnSdkInitializedEvent, config.AdUnitId);
    }

    /// <summary>
    /// Both consent calls do nothing here, so OnConsentDialogLoadedEvent and
    /// OnConsentDialogShownEvent are never raised, unlike the real SDK, which loads and shows a
    /// dialog and then raises them.
    /// </summary>
    public static void LoadConsentDialog() { }
    public static void ShowConsentDialog() { }
    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { }
    /// <summary>
    /// Ignored here: the reward event always grants the label "reward" and the amount 1, whatever
    /// was selected.
    /// </summary>
    public static void SelectReward(string adUnitId, Reward selectedReward) { }

    public static List<Reward> GetAvailableRewards(string adUnitId) =>
        loaded.Contains(adUnitId) ? new List<Reward> { new Reward { Label = "reward", Amount = 1 } } : new List<Reward>();

    public static void RequestRewardedVideo(string adUnitId) => Request(adUnitId, () => MoPubManager.OnRewardedVideoLoadedEvent);

    public static void RequestInterstitialAd(string adUnitId) => Request(adUnitId, () => MoPubManager.OnInterstitialLoadedEvent);

    /// <summary>
    /// Every request here loads, unlike the real SDK, which can instead report a load failure
    /// through OnRewardedVideoFailedEvent or OnInterstitialFailedEvent.
    /// </summary>
    static void Request(string adUnitId, Func<Action<string>> loadedEvent)
    {
        Console.WriteLine("MoPub: request " + adUnitId);
        Later.Run(LoadTime, () =>
        {
            loaded.Add(adUnitId);
            Console.WriteLine("MoPub: loaded " + adUnitId);
            MoPubManager.Raise(loadedEvent(), adUnitId);
        });
    }

    public static void ShowRewardedVideo(string adUnitId)
    {
        if (!loaded.Remove(adUnitId))
        {
            MoPubManager.OnRewardedVideoFailedToPlayEvent?.Invoke(adUnitId, "not loaded");
            return;
        }
        Console.WriteLine("MoPub: showing rewarded video " + adUnitId);
        MoPubManager.Raise(MoPubManager.OnRewardedVideoShownEvent, adUnitId);
        Later.Run(AdTime, () =>
        {
            Console.WriteLine("MoPub: rewarded video watched " + adUnitId);
            MoPubManager.OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, "reward", 1f);
            MoPubManager.Raise(MoPubManager.OnRewardedVideoClosedEvent, adUnitId);
        });
    }

    public static void ShowInterstitialAd(string adUnitId)
    {
        if (!loaded.Remove(adUnitId))
        {
            MoPubManager.OnInterstitialFailedEvent?.Invoke(adUnitId, "not loaded");
            return;
        }
        Console.WriteLine("MoPub: showing interstitial " + adUnitId);
        MoPubManager.Raise(MoPubManager.OnInterstitialShownEvent, adUnitId);
        Later.Run(AdTime, () =>
        {
            Console.WriteLine("MoPub: interstitial dismissed " + adUnitId);
            MoPubManager.Raise(MoPubManager.OnInterstitialDismissedEvent, adUnitId);
        });
    }
}

public static class MoPubManager
{
    public static Action<string> OnSdkInitializedEvent;
    public static Action OnConsentDialogLoadedEvent;
    public static Action OnConsentDialogShownEvent;
    public static Action<string> OnConsentDialogFailedEvent;
    public static Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
    public static Action<string> OnRewardedVideoLoadedEvent;
    public static Action<string, string> OnRewardedVideoFailedEvent;
    public static Action<string> OnRewardedVideoExpiredEvent;
    public static Action<string> OnRewardedVideoShownEvent;
    public static Action<string> OnRewardedVideoClickedEvent;
    public static Action<string, string> OnRewardedVideoFailedToPlayEvent;
    public static Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static Action<string> OnRewardedVideoClosedEvent;
    public static Action<string> OnRewardedVideoLeavingApplicationEvent;
    public static Action<string> OnInterstitialClickedEvent;
    public static Action<string> OnInterstitialDismissedEvent;
    public static Action<string> OnInterstitialExpiredEvent;
    public static Action<string, string> OnInterstitialFailedEvent;
    public static Action<string> OnInterstitialLoadedEvent;
    public static Action<string> OnInterstitialShownEvent;

    internal static void Raise(Action<string> e, string adUnitId) => e?.Invoke(adUnitId);
}

namespace MoPubInternal.ThirdParty.MiniJSON
{
    static class Json { }
}
