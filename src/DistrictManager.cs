/*
 * Static state that tracks the current district of a run and tunes level generation for it. Two
 * counters move apart: build_level advances as the builder places a district trigger at each
 * multiple of districtDistance along x, while level advances when the player reaches one, so
 * generation runs ahead of play. Trigger positions are stored per build level to measure progress
 * through the current district. The change and spawner methods copy values based on build_level
 * into segments, platforms and spawners, and allowed prefab indexes are redrawn once per new
 * district.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script will manage all the districts that are changing after a number of meters are displayed.
/// We have created different districts to make the player curious of what will be next.
/// Each district will be a unique environment with new scenery models to help with the visual transition.
/// Districts meters will be configured on Config.SegmentManager.districtDistance.
/// </summary>
public class DistrictManager
{
    /// <summary>
    /// District number within this run, from 1; the displayed number also adds the stored highest
    /// district.
    /// </summary>
    public static int level = 1;
    /// <summary>
    /// Stays -1 until the first initialize call reads it from Config; later calls keep the value.
    /// </summary>
    private static float districtDistance = -1;
    /// <summary>
    /// District that generation is building; starts equal to level and gains one per placed
    /// trigger.
    /// </summary>
    private static int build_level;
    private static bool needNewEnemyIndexes = true;
    private static bool needNewObsIndexes = true;
    private static int[] enemyIndexes;
    private static int[] enemyIndexesForDistrictOne = { 3, 5 };
    private static int[] obs1Indexes;
    private static int[] obs2Indexes;
    private static int currentDistrictStartMeters = -1;
    /// <summary>
    /// Maps a build level to the x meters where that district ends (trigger x plus 5); null until
    /// the first trigger is placed.
    /// </summary>
    private static Dictionary<int, int> districtsRealDistance = null;

    public static void newDistrictNow()
    {
        // Fires when the displayed district before this increment is 5; e.g. HighestDistrict 3 and
        // level 3 gives 3 + 2 = 5.
        if (PlayerDataManager.playerData.HighestDistrict + (level - 1) == 5)
            AppsFlyer.trackEvent("district_5", string.Empty);

        level++;
        // Start of the new district in x meters, the lower bound in getDistrictProgress.
        currentDistrictStartMeters = GenericSingleton<MainLoop>.Instance.calculateMetersXOnly(); // just real meters
    }

    /// <summary>
    /// Example: HighestDistrict 4 and level 2 gives district 5.
    /// </summary>
    public static int displayedCurrentDistrict()
    {
        return (PlayerDataManager.playerData.HighestDistrict - 1) + level;
    }

    /// <summary>
    /// Returns the share of the current district covered by meters, capped at 1 but not floored at
    /// 0. The end is the recorded trigger position for level, or, when none exists, the start plus
    /// 1.3 times districtDistance. Example: start 0, districtDistance 100, no record and meters 65
    /// gives 65 / 130 = 0.5.
    /// </summary>
    public static float getDistrictProgress(int meters)
    {
        int endMeters;
        // Any start of 0 or less, including the -1 reset value, counts from 0.
        int fromMeters = (currentDistrictStartMeters <= 0) ? 0 : currentDistrictStartMeters;

        // est-ce que c'est un resume après un restart ? ; sinon on calcule normalement
        if (districtsRealDistance == null || !districtsRealDistance.TryGetValue(level, out endMeters))
        {
            endMeters = fromMeters + (int)(districtDistance * 1.3f); // assume we have archived the previous
        }

        return Mathf.Min(1f, ((float)meters - fromMeters) / (endMeters - fromMeters));
    }

    public static void initialize()
    {
        level = 1;
        // Generation starts at the same district as play.
        build_level = level; // building meters / map, must be ahead of level from meters          
        needNewIndexesForNextSpawner();
        if (districtDistance < 0)
        {
            districtDistance = GenericSingleton<Config>.Instance.SegmentManager.districtDistance;
        }
        if (districtsRealDistance != null)
        {
            districtsRealDistance.Clear();
        }
        currentDistrictStartMeters = -1;
        // Dropped so a new run records trigger positions from scratch.
        districtsRealDistance = null;
    }

    /// <summary>
    /// Flags both index sets for a redraw on the next enemySpawner and obstacleSpawner call; each
    /// flag is cleared when its set is drawn.
    /// </summary>
    public static void needNewIndexesForNextSpawner()
    {
        needNewEnemyIndexes = true;
        needNewObsIndexes = true;
    }

    public static void districtTriggerAddedNow(float posx)
    {
        if (districtsRealDistance == null)
        {
            districtsRealDistance = new Dictionary<int, int>();
        }
        // Dictionary.Add throws on a key already present, so each build level holds one position,
        // 5 meters past its trigger.
        districtsRealDistance.Add(build_level, (int)(posx + 5));
        // Incremented after the Add, so the position is filed under the district this trigger
        // ends, which is the key getDistrictProgress looks up with level.
        build_level++; // add after
        needNewIndexesForNextSpawner();
    }

    public static bool mustAddDistrictTriggerNow(float posx)
    {
        // Example: districtDistance 100 and build_level 2: posx 199 floors to 1 (false), posx 200
        // floors to 2 (true).
        return Mathf.FloorToInt(posx / districtDistance) >= build_level;
    }

    /// <summary>
    /// Sets segment densities from build_level. The first branch also sets platform and vertical
    /// lengths and secondariesDensity for districts 0 and 1. The parity block and the three lines
    /// after it run for every d and replace turnsDensity, HeightChangePercent, enemiesDensity and
    /// obstaclesDensity.
    /// </summary>
    public static void changeLevel(LevelSegment seg)
    {
        int d = build_level;
        if (d <= 1) // 0 or 1
        {
            seg.turnsDensity = 0;
            seg.HeightChangePercent = 0;
            seg.secondariesDensity = 0.4f;
            seg.warpDensity = 0;
            // Example: districtDistance 400 gives q = 400 / 8 / 2 = 25, so platforms run from 1 +
            // 12 = 13 to 25.
            int q = (int)(GenericSingleton<Config>.Instance.SegmentManager.districtDistance / 8f / 2); // 1/2 hauteur immeuble pour avoir une saillie en plus
            seg.minPlatformLength = 1 + q / 2;  // 1 + q/2 pour la saillie de l'immeuble
            seg.maxPlatformLength = q;
            seg.minVerticalLength = 2;
            seg.maxVerticalLength = 7;
            seg.enemiesDensity = 0.06f;
            seg.obstaclesDensity = 0;
        }
        else if (d == 2)
        {
            seg.turnsDensity = 1;
        }
        else
        {
            seg.turnsDensity = Mathf.Clamp01(0.2f + ((d / 5) * 0.05f));
        }

        // Integer division makes these steps: even d below 10 gives 0.6, even d from 10 to 18
        // gives 0.8 and from 20 reaches 1; odd d below 100 gives 0.
        if (d % 2 == 0)
        {
            seg.turnsDensity = Mathf.Clamp01(0.6f + (d / 10) *0.2f);
        }
        else
        {
            seg.turnsDensity = Mathf.Clamp01((d / 100) * 0.2f);
        }

        seg.HeightChangePercent = Mathf.Clamp01(0.7f + (d / 10) * 0.05f);
        // Example for d = 5: d / 2 is 2, giving enemies 0.12 + 0.16 = 0.28 and obstacles 0.02 +
        // 0.04 = 0.06; HeightChangePercent stays 0.7 until d reaches 10.
        seg.enemiesDensity = Mathf.Clamp01(0.12f + (d / 2) * 0.08f);
        seg.obstaclesDensity = Mathf.Clamp01(0.02f + (d / 2) * 0.02f);
    }

    /// <summary>
    /// Sets mountain density by build_level, capped at 0.7; from district 6 on, a value already at
    /// 0.7 or more is not recomputed and only capped.
    /// </summary>
    public static void changePlatform(Platform plt)
    {
        int d = build_level;
        plt.platformBuildingDensity = 0.5f;
        if (d <= 1)
        {
            plt.mountainDensity = 0;
        }
        else if (d <= 5)
        {
            plt.mountainDensity = 0.2f;
        }
        else
        {
            if (plt.mountainDensity < 0.7f)
            {
                plt.mountainDensity = Mathf.Clamp01(0.3f + (d / 10) * 0.05f);
            }
        }

        if (plt.mountainDensity > 0.7f)
        {
            plt.mountainDensity = 0.7f;
        }
    }

    /// <summary>
    /// Fixed city layout values, identical for every district; build_level is not read.
    /// </summary>
    public static void changeCity(CitySegment seg)
    {
        seg.blockDistances = 14;
        seg.maxBlockDistances = 38;
        seg.streetSizeX = 2;
        seg.streetSizeZ = 2;
        seg.sidewalkSizeX = 2;
        seg.sidewalkSizeZ = 2;
        seg.streetSizeXmax = 2; // meme valeur
        seg.streetSizeZmax = 2;
        seg.sidewalkSizeXmax = 2;
        seg.sidewalkSizeZmax = 2;
        seg.firstRowDensity = 0.9f;
        seg.firstRowMaxHeight = 60;
        seg.secondRowDensity = 0.9f;
        seg.secondRowMaxHeight = 80;
        seg.frontDensity = 0.8f;
        seg.frontMaxHeight = 100;
        seg.frontMaxHeightBack = 250;
        seg.mainRoadDepth = 0;
        seg.belowDepth = 2;
        seg.belowDensity = 0.8f;
        seg.belowMaxHeight = 40;
        seg.folliageDensity = 0;
        seg.carLaneCrossingDensity = 0.4f; // apparitions random des voitures
        seg.carFirstLaneY = 1;
    }

    /// <summary>
    /// Sets the running share, car share and enemy prefab types for a spawner. Districts 0 and 1
    /// use indexes 3 and 5. Later districts draw q distinct random indexes, 2 plus one per 10
    /// districts, capped at the prefab count, and reuse that draw until the next district trigger
    /// raises the flag.
    /// </summary>
    public static void enemySpawner(EnemySpawner spw)
    {
        int d = build_level;
        int q;
        if (d <= 1)
        {
            spw.enemiesRunningPercent = 0.5f;
            spw.percentOfCars = 0;
            q = 2;
        }
        else
        {
            spw.enemiesRunningPercent = Mathf.Clamp01(0.5f + (d / 10) * 0.05f);
            spw.percentOfCars = Mathf.Clamp01(0.3f + (d / 10) * 0.05f);
            // Example: d = 23 gives q = 2 + 2 = 4 and enemiesRunningPercent 0.5 + 2 × 0.05 = 0.6.
            q = 2 + Mathf.FloorToInt(d / 10);
        }
        if (d <= 1)
        {
            enemyIndexes = enemyIndexesForDistrictOne;
        }
        else if (needNewEnemyIndexes)
        {
            needNewEnemyIndexes = false;
            var max = GenericSingleton<Config>.Instance.Prefabs.prefab_Enemies.Count;
            if (q > max) q = max;
            enemyIndexes = pickXuniqueIndexFrom0toLength(q, max);
        }
        spw.setAllowedIndexes(enemyIndexes);

        // Overrides the percent set above: no running in districts up to 2 while the tutorial is
        // in progress.
        if (d <= 2 && GenericSingleton<MainLoop>.Instance.tutorialIsInProgress())
        {
            spw.enemiesRunningPercent = 0;
        }
    }

    /// <summary>
    /// Same scheme for obstacles, with q = 2 plus one per 5 districts. The scheme is drawn
    /// separately for the ground and on-building prefab lists, each capped at its own size; the
    /// spawner's isOnBuilding picks which set it gets.
    /// </summary>
    public static void obstacleSpawner(ObstacleSpawner obw)
    {
        int d = build_level;
        int q;
        if (d <= 1)
        {
            q = 2;
        }
        else
        {
            q = 2 + Mathf.FloorToInt(d / 5);
        }
        if (needNewObsIndexes)
        {
            needNewObsIndexes = false;
            var max = GenericSingleton<Config>.Instance.Prefabs.prefab_Obstacles.Count;
            var x = q;
            if (x > max) x = max;
            obs1Indexes = pickXuniqueIndexFrom0toLength(x, max);
            max = GenericSingleton<Config>.Instance.Prefabs.prefab_Obstacles_On_Buildings.Count;
            x = q;
            if (x > max) x = max;
            obs2Indexes = pickXuniqueIndexFrom0toLength(x, max);
        }
        if (obw.isOnBuilding)
        {
            obw.setAllowedIndexes(obs2Indexes);
        }
        else
        {
            obw.setAllowedIndexes(obs1Indexes);
        }
    }

    /// <summary>
    /// Returns x indexes in random order taken from 0 to length - 1; callers cap x at length first.
    /// Example: length 4 and x 2 might give {2, 0}.
    /// </summary>
    private static int[] pickXuniqueIndexFrom0toLength(int x, int length)
    {
        if (x > length) x = length - 1;
        var all = new List<int>(length);
        for (int i = 0; i < length; i++) all.Add(i);
        var indexes = new int[x];
        for (int i = 0; i < x; i++)
        {
            // Drawing without replacement keeps every returned index distinct.
            var pick = UnityEngine.Random.Range(0, all.Count);
            indexes[i] = all[pick];
            all.RemoveAt(pick);
        }
        return indexes;
    }
}
