/*
 * Reports player progress to a game-services manager as achievement unlocks and percentage
 * increments. Each Check method returns early when game services are unavailable, then reads
 * counters from player data, the main loop or the district manager. It either unlocks an
 * achievement once a threshold is met or passes progress as a percentage of a target.
 * StartTimedAchievement stores a Unix timestamp in StartTime, which
 * CheckFragmentSingleRunTimeAchievements compares with the current time and clears once the
 * difference passes 5, so the timed check works only between those calls. Achievement IDs are enum
 * member names taken through ToString.
 */
using UnityEngine;
using System.Collections;
using System;
using SA.Common.Pattern;

using System.Linq;

public class LaserSharpAchievementManager : GenericSingleton<LaserSharpAchievementManager>
{
    /// <summary>
    /// Holds the Unix time string of the current timed window; null means no window is open.
    /// </summary>
    [HideInInspector]
    public string StartTime;

    /// <summary>
    /// Each member name is sent as an achievement ID through ToString, so renaming a member changes
    /// the ID that reaches the game service.
    /// </summary>
    public enum EAchievements
    {
        //DistanceAchievements
        Distance1, // 1 km
        Distance2, // 10 km
        Distance3, // Marathon distance
        Distance4,

        // Single Run Distance Achievements
        SingleRunDistance1,
        SingleRunDistance2,
        SingleRunDistance3,
        SingleRunDistance4,
        SingleRunDistance5,

        //District Achievements
        District1, // 3
        District2, // 5
        District3, // 9,
        District4, // 20

        //Slash Achievements
        Slash1, // 1
        Slash2, // 50
        Slash3, // 200 
        Slash4, // 1000
        Slash5,

        // Fragment Achievements
        Fragment1, //1000 Fragment
        Fragment2, //1000 Fragment all time
        Fragment3, //500.000 all time

        //Fragment Single Run Time Achievements
        FragmentSingle1,
        FragmentSingle2,
        FragmentSingle3,
        FragmentSingle4,

        // Shop Achievements
        Shop1,
        Shop2,
        Shop3,
        Shop4,
        Shop5,

        // Jump Achievements
        Jump1,
        Jump2,
        Jump3,

        // Misc Achievements
        Misc1,
        Misc2
    }
	
	public void StartTimedAchievement()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        // Opens the window used by CheckFragmentSingleRunTimeAchievements. When services are
        // unavailable, StartTime keeps its previous value.
        StartTime = DateTimeExtensions.GetCurrentUnixTime();
    }

    public void CheckDistanceAchievement()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        float Distance = PlayerDataManager.playerData.totalDistance;

        // Progress is the share of each target in percent, in float arithmetic: a totalDistance of
        // 250 sends 25 for Distance1 and 2.5 for Distance2.
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Distance1.ToString(), Distance * 100f / (1000 * 1)); //1000m
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Distance2.ToString(), Distance * 100f / (1000 * 10)); //10km
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Distance3.ToString(), Distance * 100f / 42195f); //MarathonDistance
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Distance4.ToString(), Distance * 100f / 563270f);
    }

    public void CheckSingleRunAchievement()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        int distance = MainLoop.Instance.calculateMeters();

        // The checks are independent rather than else-if, so a 6000 m run unlocks
        // SingleRunDistance1 through 3 in one call.
        if (distance >= 500)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.SingleRunDistance1.ToString());
        }
        if (distance >= 2000)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.SingleRunDistance2.ToString());
        }
        if (distance >= 5000)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.SingleRunDistance3.ToString());
        }
        if (distance >= 10000)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.SingleRunDistance4.ToString());
        }
        if (distance >= 20000)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.SingleRunDistance5.ToString());
        }
    }

    public void CheckDistrictAchievement()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        int district = DistrictManager.level;

        // The division is on whole numbers, so progress is truncated: district 2 gives
        // 200 / 3 = 66, not 66.67, and district 4 gives 133, above 100.
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.District1.ToString(), district * 100 / 3);
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.District2.ToString(), district * 100 / 5);
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.District3.ToString(), district * 100 / 9);
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.District4.ToString(), district * 100 / 20);

        // Misc2 needs a run with no fragments collected that reached at least district 3. Misc1
        // needs an empty SliceCounter and district 10 or more.
        if (MainLoop.Instance.FragmentsCollectedDuringRun == 0 && DistrictManager.level >= 3)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.Misc2.ToString());
        }
        if (!Debriable.SliceCounter.Any() && DistrictManager.level >= 10)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.Misc1.ToString());
        }
    }

    public void CheckFragmentAchievement()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        float fragment = PlayerDataManager.playerData.TotalFragments;

        // Fragment1 and Fragment2 receive the same percentage. For example, 250 fragments send 25
        // to both and 0.05 to Fragment3.
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Fragment1.ToString(), fragment *100f /1000f);
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Fragment2.ToString(), fragment * 100f / 1000f);
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Fragment3.ToString(), fragment * 100f / 500000f);
    }

    public void CheckFragmentSingleRunAchievements()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        int fragmentForSingleRun = MainLoop.Instance.FragmentsCollectedDuringRun;

        // FragmentSingle1 is not handled here but by the timed check below. A run with 700
        // fragments unlocks only FragmentSingle2.
        if (fragmentForSingleRun >= 500)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.FragmentSingle2.ToString());
        }
        if (fragmentForSingleRun >= 1000)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.FragmentSingle3.ToString());
        }
        if (fragmentForSingleRun >= 5000)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.FragmentSingle4.ToString());
        }
    }

    public void CheckFragmentSingleRunTimeAchievements()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        // Returns when no window was started, or after an earlier call has closed it.
        if (StartTime == null) return;

        double timeCount = DateTimeExtensions.DifferenceBetweenTwoUnixTime(DateTimeExtensions.GetCurrentUnixTime(), StartTime);
        // With a difference of 3 and 250 fragments, FragmentSingle1 unlocks. With a difference of
        // 6, StartTime is cleared, and later calls stop at the null check until
        // StartTimedAchievement runs again.
        if (timeCount <= 5 && MainLoop.Instance.FragmentsCollectedDuringRun >= 200)
        {

            
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.FragmentSingle1.ToString());
        }
        if (timeCount > 5)
        {
            StartTime = null;
        }
    }

    public void CheckShopAchievements()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        // Groups owned skins by the text before the first underscore and keeps groups with three
        // or more members. For example, red_hat, red_suit and red_boots form one group of 3.
        var skinGroups = PlayerDataManager.playerData.Skins.OwnedSets
            .Select(x => x.Split('_')[0]).ToList()
            .GroupBy(x => x).ToList()
            .Where(x => x.Count() >= 3).ToList();

        // Weapons are grouped by the text after the first underscore instead. An entry without an
        // underscore yields a single element from Split, and indexing [1] then throws.
        var weaponGroups = PlayerDataManager.playerData.Weapons.OwnedSets
            .Select(x => x.Split('_')[1]).ToList()
            .GroupBy(x => x).ToList()
            .Where(x => x.Count() >= 3).ToList();

        if (skinGroups.Any())
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.Shop2.ToString());
        }
        if (weaponGroups.Any())
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.Shop3.ToString());
        }

        var playerData = PlayerDataManager.playerData;
        // Shop1 needs more than one owned set in some category and a current set that differs from
        // the first owned set in some category. The inner check reads OwnedSets[0] of all three
        // categories.
        if (playerData.Skins.OwnedSets.Count > 1 || playerData.Weapons.OwnedSets.Count > 1 || playerData.Trails.OwnedSets.Count > 1)
        {
            if (playerData.Skins.CurrentSet != playerData.Skins.OwnedSets[0] ||
                playerData.Weapons.CurrentSet != playerData.Weapons.OwnedSets[0] ||
                playerData.Trails.CurrentSet != playerData.Trails.OwnedSets[0])
            {
                Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.Shop1.ToString());
            }
        }

        // Integer division truncates, so owning 2 trails sends 66.
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Shop4.ToString(), playerData.Trails.OwnedSets.Count * 100 / 3);

        // Shop5 unlocks once the owned sets across all three categories reach the combined size of
        // the customization UI's skin, weapon and trail lists.
        int ownedCount = playerData.Weapons.OwnedSets.Count + playerData.Trails.OwnedSets.Count + playerData.Skins.OwnedSets.Count;
        int totalCount = PlayerSetPrefabUnit.GetCustUI.PlayerSkins.Count + PlayerSetPrefabUnit.GetCustUI.Weapons.Count + PlayerSetPrefabUnit.GetCustUI.Trails.Count;
        if (ownedCount >= totalCount)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.Shop5.ToString());
        }
    }

    public void CheckEnemyAchievement()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        // Runs the reporting as a coroutine on this component, so the calls are spread over
        // frames.
        StartCoroutine(CheckEnemyAchievementCoroutine());
    }

    public IEnumerator CheckEnemyAchievementCoroutine()
    {
        // Adds the stored lifetime total to the count held by AnalyticsManager. The value is read
        // once, so every later step uses this same sum.
        int enemiesKilled = PlayerDataManager.playerData.totalEnemiesKill + GenericSingleton<AnalyticsManager>.Instance.enemyCount;

        if (enemiesKilled > 0)
        {
            Singleton<UM_GameServiceManager>.Instance.UnlockAchievement(EAchievements.Slash1.ToString());
        }
        // Yielding null waits one frame before the next increment call.
        yield return null;

        // Integer percentages: 30 kills send 60 here, 15 for Slash3 and 3 for Slash4.
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Slash2.ToString(), enemiesKilled * 100 / 50);
        yield return null;

        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Slash3.ToString(), enemiesKilled * 100 / 200);
        yield return null;

        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Slash4.ToString(), enemiesKilled * 100 / 1000);
    }

    public void CheckJumpAchievements()
    {
        if (!Utilities.IsGameServicesAvailable()) return;

        int jumps = PlayerDataManager.playerData.JumpCounter;

        // Jump1's percentage equals the jump count, so 40 jumps send 40 to Jump1 and 4 to Jump2.
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Jump1.ToString(), jumps * 100 / 100);
        Singleton<UM_GameServiceManager>.Instance.IncrementAchievement(EAchievements.Jump2.ToString(), jumps * 100 / 1000);
    }
}
