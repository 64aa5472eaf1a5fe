/*
 * Holds prefab references for level segments, city segments, tutorial, bonuses, rooftops,
 * buildings, platforms, obstacles and enemies in one ScriptableObject asset. Single prefabs are
 * plain fields and variant pools are lists. PurgeNullItems strips empty or broken entries from
 * each of these lists and leaves the single fields as they are.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// As a ScriptableObject, its public fields are serialized into an asset and edited in the
/// Inspector, not set per scene.
/// </summary>
public class PrefabCollection : ScriptableObject
{
    /// <summary>
    /// A Header only draws a heading above the next field, so each following field is grouped under
    /// it until the next Header.
    /// </summary>
    [Header("LevelSegment")] public GameObject prefab_Platform;
    public GameObject prefab_Currency;
    public GameObject prefab_Mega;
    public GameObject prefab_Currency_Collected;
    public GameObject prefab_EnemySpawner;
    public GameObject prefab_Warp;
    public GameObject prefab_ObstacleSpawner;
    public GameObject prefab_DirectionTrigger;
    public GameObject prefab_DistrictTrigger;
    public GameObject prefab_Building;
    public GameObject prefab_SpeedArrow;
    public GameObject prefab_SpeedArrowVFX;

    [Header("CitySegment")] public GameObject prefab_CarLane;
    public GameObject prefab_Cars;
    public GameObject streetFoliagePrefabs;
    public GameObject prefab_TutorialTrigger;

    [Header("Tutorial")] public GameObject prefab_Trajectory1;
    public GameObject prefab_Trajectory2;

    [Header("Bonuses")] public GameObject prefab_Bonus1;
    public GameObject prefab_Bonus2;
    public GameObject prefab_Bonus1_OnPlayerVFX;
    public GameObject prefab_Bonus2_OnPlayerVFX;
    
    /// <summary>
    /// Having no Header of its own, this field appears under the Bonuses heading.
    /// </summary>
    public GameObject prefabFragmentMagnet;


    /// <summary>
    /// The initializers make every list non-null on a new instance, so the RemoveAll calls below
    /// never hit a null list there; serialized asset data replaces these contents.
    /// </summary>
    [Header("Rooftop")] public List<GameObject> GreebleList = new List<GameObject>();
    public List<GameObject> StructureList = new List<GameObject>();
    public List<GameObject> InLineList = new List<GameObject>();
    public List<GameObject> EdgeLineList = new List<GameObject>();
    public List<GameObject> LandmarkList = new List<GameObject>();

    [Header("Buildings")] public List<GameObject> BuildingsList = new List<GameObject>();
    public List<GameObject> BuildingsForPlatformsList = new List<GameObject>();
    public List<GameObject> prefab_Panel_Random = new List<GameObject>();
    public List<GameObject> BarPanelList = new List<GameObject>();
    public List<GameObject> TopHologramList = new List<GameObject>();
    public List<GameObject> FrontHologramList = new List<GameObject>();

    /// <summary>
    /// These two lists have no Header, so the Inspector shows them under Buildings.
    /// </summary>
    public List<GameObject> prefabs_fragPatterns = new List<GameObject>();
    public List<GameObject> prefabs_fragLandmarks = new List<GameObject>();

    [Header("Platforms")] public List<GameObject> prefab_Middles = new List<GameObject>();
    public List<GameObject> prefab_Sides = new List<GameObject>();
    public List<GameObject> prefab_Ramps = new List<GameObject>();
    public List<GameObject> prefab_Turns = new List<GameObject>();
    public List<GameObject> prefab_FlatRamps = new List<GameObject>();

    [Header("ObstacleSpawner")] public List<GameObject> prefab_Obstacles = new List<GameObject>();
    public List<GameObject> prefab_Obstacles_On_Buildings = new List<GameObject>();

    [Header("Enemies")] public List<GameObject> prefab_Enemies = new List<GameObject>();
    /// <summary>
    /// This Header covers both tutorial enemy lists, since the second has none.
    /// </summary>
    [Header("Enemies for Tutorial")] public List<GameObject> prefab_EnemiesTutorial = new List<GameObject> ( );
    public List<GameObject> prefab_EnemiesTutorial2 = new List<GameObject> ( );

    [Header("Enemy Cars")] public List<GameObject> prefab_EnemyCars = new List<GameObject>();

    /// <summary>
    /// RemoveAll goes through Unity's overloaded equality, which reports destroyed or missing
    /// objects as null, so slots shown as None or Missing also go. Surviving items keep their
    /// order: [A, null, B] becomes [A, B].
    /// </summary>
    public void PurgeNullItems()
    {
        GreebleList.RemoveAll(a => a == null);
        StructureList.RemoveAll(a => a == null);
        InLineList.RemoveAll(a => a == null);
        EdgeLineList.RemoveAll(a => a == null);
        LandmarkList.RemoveAll(a => a == null);

        BuildingsList.RemoveAll(a => a == null);
        BuildingsForPlatformsList.RemoveAll(a => a == null);
        prefab_Panel_Random.RemoveAll(a => a == null);
        BarPanelList.RemoveAll(a => a == null);
        TopHologramList.RemoveAll(a => a == null);
        FrontHologramList.RemoveAll(a => a == null);

        prefabs_fragPatterns.RemoveAll(a => a == null);
        prefabs_fragLandmarks.RemoveAll(a => a == null);

        prefab_Middles.RemoveAll(a => a == null);
        prefab_Sides.RemoveAll(a => a == null);
        prefab_Ramps.RemoveAll(a => a == null);
        prefab_Turns.RemoveAll(a => a == null);
        prefab_FlatRamps.RemoveAll(a => a == null);

        prefab_Obstacles.RemoveAll(a => a == null);
        prefab_Obstacles_On_Buildings.RemoveAll(a => a == null);

        prefab_Enemies.RemoveAll(a => a == null);
        prefab_EnemyCars.RemoveAll(a => a == null);

        // With these two, each of the 24 list fields declared above is purged.
        prefab_EnemiesTutorial.RemoveAll ( a => a == null );
        prefab_EnemiesTutorial2.RemoveAll ( a => a == null );
    }
}
