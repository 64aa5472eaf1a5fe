using System;
using System.Collections.Generic;
using Facebook.Unity;
using Firebase.Analytics;

/// <summary>
/// Tracks screens, settings, runs and ads for Firebase and Facebook, and counts each run into the
/// player's totals when it ends.
/// </summary>
public class AnalyticsManager : GenericSingleton<AnalyticsManager>
{
    public bool isReady;
    public DateTime loginTime;
    public DateTime startRunTime;
    public string deathType;
    public int enemyCount;
    public double timeBeetweenAds;

    public bool isFirstImpressionOfSession = true;
    public bool isFirstReviveRewardAd = true;
    public bool isFirstX2RewardAd = true;

    private DateTime lastAdTime = DateTime.MinValue;
    /// <summary>
    /// Seconds played in the current run, summed over its revives.
    /// </summary>
    private double runTime;

    protected override void Awake()
    {
        base.Awake();
        loginTime = DateTime.Now;
        isReady = true;
    }

    public void TrackScreen(string screenName)
    {
        FirebaseAnalytics.LogEvent("Screen", "Screen_name", screenName);
    }

    public void TrackMenuHome(string action)
    {
        FirebaseAnalytics.LogEvent("Menu_home", "Action", action);
    }

    public void TrackMenuSetting(string setting, bool newOnValue)
    {
        FirebaseAnalytics.LogEvent("Menu_setting", new Parameter("Setting", setting), new Parameter("Value", newOnValue ? "On" : "Off"));
    }

    public void TrackEndTutorial()
    {
        FirebaseAnalytics.LogEvent("Tutorial_complete");
    }

    public void StartRun()
    {
        startRunTime = DateTime.Now;
        runTime = 0;
        enemyCount = 0;
        FirebaseAnalytics.LogEvent("Run_start", "Run", PlayerDataManager.playerData.runNumber + 1);
    }

    public void IncrementeEnemyKillCount()
    {
        enemyCount++;
    }

    /// <summary>
    /// Adds the time since the run started, or since the revive, to the run's time.
    /// </summary>
    public void CalculRunTime(bool usedContinue)
    {
        double played = (DateTime.Now - startRunTime).TotalSeconds;
        runTime = usedContinue ? runTime + played : played;
    }

    /// <summary>
    /// The run is over: its achievements are checked, it is counted with its distance and kills into the
    /// player's totals, and the totals are saved.
    /// </summary>
    public void TrackRunOver()
    {
        PlayerData playerData = PlayerDataManager.playerData;
        int distance = MainLoop.Instance.calculateMeters();
        LaserSharpAchievementManager achievements = GenericSingleton<LaserSharpAchievementManager>.Instance;
        // Reads the saved kills plus this run's, so it runs before they are added.
        achievements.CheckEnemyAchievement();

        playerData.runNumber++;
        playerData.totalDistance += distance;
        playerData.totalEnemiesKill += enemyCount;
        enemyCount = 0;

        achievements.CheckDistanceAchievement();
        achievements.CheckSingleRunAchievement();
        achievements.CheckDistrictAchievement();
        achievements.CheckFragmentAchievement();
        achievements.CheckFragmentSingleRunAchievements();
        achievements.CheckJumpAchievements();
        PlayerDataManager.SavePlayerData();

        FirebaseAnalytics.LogEvent("Run_over", new Parameter("Death", deathType ?? string.Empty), new Parameter("Distance", distance),
            new Parameter("Run_time", (long)runTime), new Parameter("Run", playerData.runNumber));
    }

    /// <summary>
    /// Before an ad shows: for a rewarded ad whether it is the player's first of its kind, from the saved
    /// time of the last one, which it then stamps. The session's first impression stays set until the
    /// ad's event has read it.
    /// </summary>
    public void CheckAnalyticData(AdsType adType, bool isFirstImpression, RewardType rewardType)
    {
        if (adType != AdsType.Reward)
            return;

        PlayerData playerData = PlayerDataManager.playerData;
        if (rewardType == RewardType.Revive)
        {
            isFirstReviveRewardAd = playerData.lastAddRevive == DateTime.MinValue;
            playerData.lastAddRevive = DateTime.Now;
        }
        else if (rewardType == RewardType.X2orbe)
        {
            isFirstX2RewardAd = playerData.lastAddX2 == DateTime.MinValue;
            playerData.lastAddX2 = DateTime.Now;
        }
    }

    /// <summary>
    /// Seconds since the previous ad, 0 for the first of the session.
    /// </summary>
    public void CheckLastAdTime()
    {
        timeBeetweenAds = lastAdTime == DateTime.MinValue ? 0 : (DateTime.Now - lastAdTime).TotalSeconds;
        lastAdTime = DateTime.Now;
    }

    public void LogEventFacebook(int value, string eventName, string parameterName)
    {
        FB.LogAppEvent(eventName, value, new Dictionary<string, object> { { parameterName, value } });
    }

    /// <summary>
    /// The session's play time is added to the player's total time.
    /// </summary>
    public void FinishSession()
    {
        int seconds = (int)(DateTime.Now - PlayerDataManager.playerData.sessionStartTime).TotalSeconds;
        PlayerDataManager.playerData.totalTime += seconds;
        PlayerDataManager.playerData.lastSession = DateTime.Now;
        FirebaseAnalytics.LogEvent("Session_end", "Seconds", seconds);
    }
}
