/*
 * Builds one procedural run of track as a child hierarchy. The run has an opening ramp, side or
 * turn piece, a row of middle pieces and a closing piece. It can also carry a building under it or
 * behind it, a front hologram, speed arrows and triggers. The randomize and setAs methods fill the
 * public fields first (length, PlatformIndex, mountain, building and ramp settings); buildIt reads
 * them afterwards to pick prefabs from Config and to step a running position along +x. buildIt
 * then fits one parent BoxCollider over the pieces and merges their meshes per material; OnDestroy
 * frees those meshes and clean clears everything so buildIt can run again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Platform : MonoBehaviour 
{
	/// <summary>
	/// Tag given to every merged mesh object MergePlaforms creates.
	/// </summary>
	private static string platformString = "Platform";

	public bool randomize;
	public bool doubleColliderSize;
    /// <summary>
    /// Subtracted from x after each piece so neighbouring pieces overlap slightly; the parent
    /// collider later spans them as one box.
    /// </summary>
    public float artificialJoint;
    /// <summary>
    /// Chooses which axis getRamp2Position offsets a closing turn along, and is passed on to the
    /// direction trigger.
    /// </summary>
    public bool isVertical = false;
    public bool isDistrict = false;

    public MountainType mountainType;
    public enum MountainType
    {
        None,
        Up,
        Down
    }

    public bool isBuilding;

    private BuildingWrapper buildWrapper;

    public bool withBackBuilding;
    /// <summary>
    /// When set, setIsBuilding never gives the platform a back building.
    /// </summary>
    public bool ForceNoBackBuilding;

    private BuildingWrapper backBuilding;


    [Header("Ramps")]
    [Space(10)]
    public SideType ramp1Type;
    /// <summary>
    /// buildIt can overwrite this with NoRamp while placing a closing side piece for a building
    /// with no ramps.
    /// </summary>
    public SideType ramp2Type;
    public enum SideType
    {
        NoRamp,
        Up,
        Down,
        ContinuesRamp,
        TurnLeft,
        TurnRight
    }

    private Hologram frontHolo;
    /// <summary>
    /// The closing piece placed last by buildIt; the getRamp2 methods read its position.
    /// </summary>
    private GameObject ramp2;
    private GameObject directionTrigger;

    [Header("Vars")]
    public float ramp1Dist;
    /// <summary>
    /// World x distance from the start of the platform to where the closing piece begins.
    /// </summary>
    public float ramp2Dist;
    
    /// <summary>
    /// Forces speed arrows in buildIt regardless of their density roll.
    /// </summary>
    public bool isFirstPlatform;
    public bool isFirstTutorialPlatform;
    public bool isSecondTutorialPlatform;
    public bool isThirdTutorialPlatform;

    private void OnEnable()
    {
        DistrictManager.changePlatform(this);
    }

    public void randomizeMountain()
    {
        // Draws a mountain with probability mountainDensity, then splits it evenly between Up and
        // Down; at the default 0.5 that gives 25% Up, 25% Down and 50% None.
        mountainType = (Random.Range(0f, 1f) < mountainDensity) ? (Random.Range(0f, 1f) < 0.5f) ? MountainType.Up : MountainType.Down : MountainType.None;
    }

    public void randomizeBuilding()
    {
        // Platforms of length 1 or 2 never become buildings, so length must be set before this
        // runs.
        setIsBuilding(length > 2 && Random.Range(0f, 1f) <= platformBuildingDensity);
    }

    /// <summary>
    /// Besides storing the flag, rerolls values that depend on it and decides the back building, so
    /// it should run after mountainType and ramp2Type are set.
    /// </summary>
    public void setIsBuilding(bool isB)
    {
        isBuilding = isB;

        if(isBuilding)
        {
            // A building cannot sit on a descending run: Down becomes Up or None with equal
            // chance.
            if (mountainType == MountainType.Down)
            {
                mountainType = (Random.Range(0f, 1f) <= 0.5f) ? MountainType.Up : MountainType.None;
            }
            // Districts always get a flat run under the building.
            if(isDistrict)
            {
                mountainType = MountainType.None;
            }
            // Building Ramp Type
            buildingRampType = (Random.Range(0f, 1f) <= buildingRampNoneDensity) ? BuildingRampType.None : BuildingRampType.Both;
            // A building ending in a turn keeps Both ramps, so the turn piece at the end stays
            // active.
            if (buildingRampType == BuildingRampType.None)
            {
                if (ramp2Type == SideType.TurnLeft || ramp2Type == SideType.TurnRight)
                    buildingRampType = BuildingRampType.Both;
            }
        }

        // A back building is only rolled for platforms that are not buildings and are not forced
        // to skip it; otherwise it is cleared.
        withBackBuilding = (!isBuilding && !ForceNoBackBuilding) ? Random.Range(0f, 1f) <= backBuildingDensity : false;
    }

    public void randomizeType()
    {
        // PlatformIndex is 1-based: the integer Range excludes its upper bound, so it yields 1 to
        // Count, and prefab lists are read at PlatformIndex - 1.
        PlatformIndex = Random.Range(1, GenericSingleton<Config>.Instance.Prefabs.prefab_Middles.Count + 1);
        randomizeMountain();
        randomizeBuilding();
    }
    public void randomizeTypeWithDifferentOne()
    {
        int middlesCount = GenericSingleton<Config>.Instance.Prefabs.prefab_Middles.Count;
        // Adds an offset of 1 to Count - 2 and wraps back into 1..Count, which always lands on a
        // different index. Example with 4 middles and index 2: offset 1 gives (3 % 4) + 1 = 4,
        // offset 2 gives (4 % 4) + 1 = 1. An offset of Count - 1 would be needed to return 2, and
        // the range excludes it.
        PlatformIndex = ((PlatformIndex + Random.Range(1, (middlesCount - 1))) % middlesCount) + 1;
        randomizeMountain();
        randomizeBuilding();
    }

    void Randomize()
    {
        // Gives a length from 1 to 9, drawn first so the building decision sees it.
        length = Random.Range(1, 10);
        randomizeType();
    }

    [Header("Parameters")]
    public int PlatformIndex = 1;
	public int length = 3;

    [Space(10)]
    [Header("Mountain")]
    public float mountainDensity = 0.5f;

    [Space(10)]
    [Header("Building")]
    public float platformBuildingDensity = 0.5f;
    /// <summary>
    /// Building depth is drawn with an integer Range, so it falls between buildingMinDepth and one
    /// less than this value.
    /// </summary>
    public int buildingMaxDepth = 50;
    public int buildingMinDepth = 20;
    /// <summary>
    /// Chance that setIsBuilding picks BuildingRampType.None instead of Both.
    /// </summary>
    public float buildingRampNoneDensity = 0.5f;
    /// <summary>
    /// None puts side pieces at both ends of a building, EndOnly keeps only the end ramp, StartOnly
    /// only the start ramp, and Both keeps both ramps.
    /// </summary>
    public enum BuildingRampType
    {
        None,
        Both,
        EndOnly,
        StartOnly
    }
    public BuildingRampType buildingRampType = BuildingRampType.Both;
    public float buildingHeightDiff = 0.1f; // differance between the Y of the base collider to the platform top
    public float buildingBoxHeightDiff = -2f; // differance between the Y of the building box to the Y of the base collider
    public float buildingWidthFactor = 1.6675f; // 10x Width ==> 16.675x Width

    [Header("Back Building")]
    public float backBuildingDensity = 0.5f;

    /// <summary>
    /// Any negative value turns off the cap on how far buildIt extends. A non-negative value stops
    /// the middle loop once the run passes it and caps building widths at this value plus 2.
    /// </summary>
    public float maxDesiredDistance = -1f;

    /// <summary>
    /// Vertical step applied for each ramp or mountain piece.
    /// </summary>
    public float ramps_height = 2.5f;

    [Space(10)]
    [Header("Front Hologram")]
    public bool withFrontHologram = true;

    public float frontHoloDensity = 0.5f;
    /// <summary>
    /// Offset from the running build position to where the front hologram is placed.
    /// </summary>
    public Vector3 holoPosition = new Vector3(0, -23.30f, 6.80f);

    [Space(10)]
    [Header("Speed Arrow")]
    public bool withSpeedArrow = true;
    public float speedArrowDensity = 0.2f;

    /// <summary>
    /// Every piece instantiated by buildIt; MergePlaforms reads their meshes and then strips them.
    /// </summary>
    public List<GameObject> Platforms = new List<GameObject>();
    // How many merged meshes MergePlaforms put first among the children.
    int mergedMeshCount;



    
    public float secondaries_posFromTop = 1;

    /// <summary>
    /// Walks startPos along +x: each piece is instantiated, measured, moved forward by half its
    /// width, and the position is then advanced by the other half less artificialJoint. Pieces are
    /// measured before they are moved, so only the size of the bounds is used. The opening piece is
    /// placed first, then any building or back building, then the middle pieces, then the closing
    /// piece. After that come the colliders, triggers and the mesh merge.
    /// </summary>
    public void buildIt(bool fromEditor)
    {
        Vector3 firstPosition = transform.position;

        GameObject currentSecondaryType;
        GameObject platform;

        // positionning variables
        Vector3 startPos = firstPosition;
        //SPEED ARROW
        withSpeedArrow = isFirstPlatform || (withSpeedArrow && Random.Range(0f, 1f) < speedArrowDensity);
        // At most four arrows, placed on odd loop steps, so a run needs at least 8 middle pieces
        // to get all four.
        int nbArrow = withSpeedArrow ? 4 : 0;
        

        // First part
        if (ramp1Type == SideType.Up || ramp1Type == SideType.Down)
        {
            // A ramp that runs against the mountain direction uses the flat ramp prefab instead of
            // the sloped one.
            if ((mountainType == MountainType.Up && ramp1Type == SideType.Down) || (mountainType == MountainType.Down && ramp1Type == SideType.Up))
                currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_FlatRamps[PlatformIndex - 1];
            else
                currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Ramps[PlatformIndex - 1];
            // Within this branch ramp1Type is Up or Down, so the test holds exactly when ramp1Type
            // is Down. The piece is then placed one ramps_height lower, and y is raised back after
            // its rotation.
            if (ramp1Type == SideType.Down || (mountainType == MountainType.Down && ramp1Type != SideType.Up))
                startPos.y -= ramps_height;
        }
        else if (ramp1Type == SideType.ContinuesRamp)
        {
            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Middles[PlatformIndex - 1];
        }
        else if (ramp1Type == SideType.TurnLeft || ramp1Type == SideType.TurnRight)
        {
            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Turns[PlatformIndex - 1];
        }
        else
        {
            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Sides[PlatformIndex - 1];
        }

        platform = Instantiate(currentSecondaryType, startPos, Quaternion.identity);
        platform.transform.parent = transform;

        Platforms.Add(platform);

        Bounds platformBounds;
        // Pieces are measured by their BoxCollider when they have one, otherwise by their
        // MeshRenderer.
        if(platform.GetComponent<BoxCollider>())
        {
            platformBounds = platform.GetComponent<BoxCollider>().bounds;
        }
        else
        {
            platformBounds = platform.GetComponent<MeshRenderer>().bounds;
        }
        startPos.x += platformBounds.size.x / 2;

        platform.transform.position = startPos;

        // Ramp end rotation
        if (ramp1Type == SideType.Down)
        {
            // A Down ramp is the Up prefab turned 180 degrees about y.
            platform.transform.rotation = Quaternion.Euler(platform.transform.rotation.x, 180, platform.transform.rotation.z);
            startPos.y += ramps_height;
        }
        else if (ramp1Type == SideType.TurnRight)
        {
            platform.transform.rotation = Quaternion.Euler(platform.transform.rotation.x, 90, platform.transform.rotation.z);
        }

        // platform pos
        startPos.x += platformBounds.size.x / 2;

        // subtract by a small amount so all blocks are joined (we fit colliders at the end)
        startPos.x -= artificialJoint;

        // distance between the flat and the first middle
        ramp1Dist = startPos.x - firstPosition.x;

        Platforms.Add(platform);

        // Building
        if (isBuilding)
        {
            // Without a start ramp the opening piece is hidden; MergePlaforms skips inactive
            // pieces, so it is not drawn.
            if (buildingRampType != BuildingRampType.Both)
                platform.SetActive(false);

            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Building;

            platform = Instantiate(currentSecondaryType, startPos, Quaternion.identity);
            platform.transform.parent = transform;

            buildWrapper = platform.GetComponent<BuildingWrapper>();
            buildWrapper.withCollider = true;
            buildWrapper.noBuildingCollider = true;
            // Floor count follows the current height, e.g. y = 10 gives (int)16.8 = 16 floors; a
            // height of zero or below gives no floors.
            buildWrapper.nbFloors = (int)(1.68f * (startPos.y));

            int LengthForBuildingSize;
            // Length in track units, then scaled to building width. Example with length 5: None
            // gives 3 * 10 + 16 = 46 and (int)(46 * 1.6675) = 76; EndOnly gives 4 * 10 + 8 = 48
            // and 80; any other type gives 50 and 83. With maxDesiredDistance 60 the width becomes
            // 62.
            if (buildingRampType == BuildingRampType.None)
                LengthForBuildingSize = (length - 2) * 10 + 16;
            else if (buildingRampType == BuildingRampType.EndOnly)
                LengthForBuildingSize = (length - 1) * 10 + 8;
            else LengthForBuildingSize = length * 10;

            buildWrapper.buildingWidth = (int) (LengthForBuildingSize * buildingWidthFactor);
            if ( maxDesiredDistance > 0 && maxDesiredDistance < buildWrapper.buildingWidth )
                buildWrapper.buildingWidth = (int) maxDesiredDistance + 2;

            buildWrapper.buildingDepth = Random.Range(buildingMinDepth, buildingMaxDepth);
            buildWrapper.withRooftops = true;
            buildWrapper.isWithPlatform = true;
            buildWrapper.buildIt();

            buildWrapper = platform.GetComponent<BuildingWrapper>();

            BoxCollider mainBox = buildWrapper.getMainCollider();

            // If the building has no main collider, platformBounds still holds the opening piece's
            // bounds and that is used for the offset below.
            if (mainBox)
                platformBounds = mainBox.bounds;

            Vector3 buildingPos = startPos;
            // Drops the building by its collider height less buildingHeightDiff and pulls it back
            // by half its depth, so its top ends near the track surface.
            buildingPos.y -= platformBounds.size.y - buildingHeightDiff;
            buildingPos.z -= platformBounds.size.z / 2;

            platform.transform.position = buildingPos;
        }
        // back building
        else if (withBackBuilding)
        {
            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Building;

            GameObject backPlatform = Instantiate(currentSecondaryType, startPos, Quaternion.identity);
            backPlatform.transform.parent = transform;

            backBuilding = backPlatform.GetComponent<BuildingWrapper>();
            backBuilding.withCollider = true;
            backBuilding.noBuildingCollider = true;
            // A back building is scaled 1.4 to 2 times as tall as a platform building at the same
            // height.
            backBuilding.nbFloors = (int)(1.68f * (startPos.y) * Random.Range(1.4f, 2f));

            int LengthForBuildingSize;
            // Uses the same width formula as a platform building, still reading buildingRampType.
            if (buildingRampType == BuildingRampType.None)
                LengthForBuildingSize = (length - 2) * 10 + 16;
            else if (buildingRampType == BuildingRampType.EndOnly)
                LengthForBuildingSize = (length - 1) * 10 + 8;
            else LengthForBuildingSize = length * 10;

            backBuilding.buildingWidth = (int)(LengthForBuildingSize * buildingWidthFactor);
            if (maxDesiredDistance > 0 && maxDesiredDistance < backBuilding.buildingWidth)
                backBuilding.buildingWidth = (int)maxDesiredDistance + 2;

            backBuilding.buildingDepth = Random.Range(buildingMinDepth, buildingMaxDepth);
            backBuilding.withRooftops = false;
            backBuilding.isWithPlatform = false;
            backBuilding.buildIt();

            backBuilding = backPlatform.GetComponent<BuildingWrapper>();

            BoxCollider mainBox = backBuilding.getMainCollider();

            if (mainBox)
                platformBounds = mainBox.bounds;

            Vector3 buildingPos = startPos;
            // The back building stands on y = 0 and is pushed back along z by the opening piece's
            // collider depth.
            buildingPos.y = 0;
            Collider platformCollider = platform.GetComponent<Collider>();
            if (platformCollider)
               buildingPos.z += platformCollider.bounds.size.z;

            backPlatform.transform.position = buildingPos;
        }

        // Loop step that can hold the front hologram, e.g. length 5 gives step 2.
        int half_nb = length / 2;
        int iterator = 0;


        while(iterator < length)
        {

            // Secondary part
            bool end = false;

            // Every piece of a mountain run is a flat ramp, and each one moves y by ramps_height
            // in the mountain's direction.
            if(mountainType != MountainType.None)
                currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_FlatRamps[PlatformIndex - 1];
            else
            {
                if (isBuilding)
                {
                    // In a building, the first piece becomes a side piece unless ramps are Both,
                    // and with None the last piece is one too.
                    if ((buildingRampType != BuildingRampType.Both && iterator == 0) ||
                        ((buildingRampType == BuildingRampType.None && iterator == length - 1)))
                    {
                        currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Sides[PlatformIndex - 1];
                        // Marks the closing side piece so it is turned to face the other way
                        // below.
                        if (iterator == length - 1)
                            end = true;
                    }
                    else
                        currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Middles[PlatformIndex - 1];
                }
                else
                    currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Middles[PlatformIndex - 1];
            }

            platform = Instantiate(currentSecondaryType, startPos, Quaternion.identity);

            platform.transform.parent = transform;

            if (platform.GetComponent<BoxCollider>())
            {
                platformBounds = platform.GetComponent<BoxCollider>().bounds;
            }
            else
            {
                platformBounds = platform.GetComponent<MeshRenderer>().bounds;
            }

                

            // platform position
            if (mountainType == MountainType.Down)
                startPos.y -= ramps_height;

            startPos.x += platformBounds.size.x / 2;

            platform.transform.position = startPos;

            if (mountainType == MountainType.Up)
            {
                platform.transform.rotation = Quaternion.Euler(platform.transform.rotation.x, 180, platform.transform.rotation.z);
                startPos.y += ramps_height;
            }
            if(end)
            {
                platform.transform.rotation = Quaternion.Euler(platform.transform.rotation.x, 180, platform.transform.rotation.z);
                // Setting NoRamp here makes the last part pick a plain side piece, which is then
                // hidden because the ramp type is None.
                ramp2Type = SideType.NoRamp;
            }

            Platforms.Add(platform);

            // Holo
            if( iterator == half_nb && withFrontHologram && Random.Range(0f, 1f) < frontHoloDensity && !isBuilding && ramp2Type != SideType.TurnLeft && ramp2Type != SideType.TurnRight)
            {
                GameObject holo = GenericSingleton<Config>.Instance.Prefabs.FrontHologramList.PickRandom();
                GameObject frontHoloInstance = Instantiate(holo);
                var position = startPos + holoPosition;
                frontHoloInstance.transform.parent = transform;
                frontHoloInstance.transform.position = position;
                frontHoloInstance.transform.Rotate(0, 180, 0);
                frontHolo = frontHoloInstance.GetComponent<Hologram>();

                if(frontHolo)
                    frontHolo.updateScale();
            }

            //SPEED ARROW
            if (nbArrow > 0 && iterator % 2 == 1 && mountainType == MountainType.None)
            {
                nbArrow--;
                GameObject arrow = GenericSingleton<Config>.Instance.Prefabs.prefab_SpeedArrow;
                Vector3 position = startPos;
                // Raised slightly above the running position.
                position.y += 0.01f;
                GameObject arrowSpawn = Instantiate(arrow, position, Quaternion.identity);
                arrowSpawn.transform.parent = transform;
            }

            // subtract by a small amount so all blocks are joined (we fit colliders at the end)
            startPos.x += platformBounds.size.x / 2;
            startPos.x -= artificialJoint;

            // The check follows placement, so the piece that crosses the limit is kept and the
            // loop stops after it.
            if (maxDesiredDistance >= 0 && startPos.x - firstPosition.x > maxDesiredDistance)
                break;

            iterator++;
        }

        // Last part

        if(ramp2Type == SideType.Up || ramp2Type == SideType.Down)
        {
            // A ramp that continues the mountain direction uses the flat ramp prefab; otherwise
            // the sloped ramp is used.
            if ((mountainType == MountainType.Up && ramp2Type == SideType.Up) || (mountainType == MountainType.Down && ramp2Type == SideType.Down))
                currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_FlatRamps[PlatformIndex - 1];
            else
                currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Ramps[PlatformIndex - 1];
            if (ramp2Type == SideType.Down)
                startPos.y -= ramps_height;
        }
        else if (ramp2Type == SideType.ContinuesRamp)
        {
            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Middles[PlatformIndex - 1];
        }
        else if(ramp2Type == SideType.TurnLeft || ramp2Type == SideType.TurnRight)
        {
            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Turns[PlatformIndex - 1];
        }
        else
        {
            currentSecondaryType = GenericSingleton<Config>.Instance.Prefabs.prefab_Sides[PlatformIndex - 1];
        }

        platform = Instantiate(currentSecondaryType, startPos, Quaternion.identity);
        platform.transform.parent = transform;

        ramp2 = platform;

        // Ramp end rotation
        if (ramp2Type == SideType.Down)
        {
        }
        else if (ramp2Type == SideType.TurnLeft)
        {
            // TurnLeft is turned -90 degrees. Every type except Down and TurnLeft is turned 180,
            // while a Down ramp keeps its prefab orientation.
            platform.transform.rotation = Quaternion.Euler(platform.transform.rotation.x, -90, platform.transform.rotation.z); 
        }
        else
        {
            platform.transform.rotation = Quaternion.Euler(platform.transform.rotation.x, 180, platform.transform.rotation.z);
        }

        BoxCollider realCollider = null;
        if (platform.GetComponent<BoxCollider>())
        {
            realCollider = platform.GetComponent<BoxCollider>();
            platformBounds = realCollider.bounds;
        }
        else
        {
            platformBounds = platform.GetComponent<MeshRenderer>().bounds;
        }
        

        // Measured before the closing piece is moved forward, so this is where that piece begins.
        ramp2Dist = startPos.x - firstPosition.x;

        // Only turns whose piece has a BoxCollider shift by the collider's x center and get a
        // direction trigger.
        bool addUp = ( ramp2Type == SideType.TurnLeft || ramp2Type == SideType.TurnRight ) && realCollider != null;
        if (addUp)
        {
            startPos.x += realCollider.center.x;
        }

        startPos.x += platformBounds.size.x / 2;

        platform.transform.position = startPos;

        Platforms.Add(platform);

        // With no building ramps the closing piece stays as a hidden collider source, just like
        // the opening one.
        if (isBuilding && buildingRampType == BuildingRampType.None)
            platform.SetActive(false);

        // Must run before MergePlaforms, which removes the renderers that FitColliderToChildren
        // does not need but that calculateSize may read.
        generateMasterCollider();

        //Direction Trigger
        if (addUp)
        {
            GameObject directionTrigger = Instantiate(GenericSingleton<Config>.Instance.Prefabs.prefab_DirectionTrigger, startPos, Quaternion.identity);
            DirectionTrigger dTrigger = directionTrigger.GetComponent<DirectionTrigger>();
            if (dTrigger)
            {
                dTrigger.transform.parent = transform;
                dTrigger.transform.name = name + "_DirectionTrigger";
                dTrigger.setDirectionFromTurn(ramp2Type, isVertical);
            }
        }

        if (isDistrict)
        {
            // The district trigger is placed at the platform's starting position.
            GameObject district = Instantiate(GenericSingleton<Config>.Instance.Prefabs.prefab_DistrictTrigger, firstPosition, Quaternion.identity);
            district.transform.parent = transform;
        }

        startPos.x += platformBounds.size.x / 2;

     

        MergePlaforms();
    }

    /// <summary>
    /// Groups the active pieces by shared material and bakes each group into one mesh on a new
    /// child object. Every piece then loses its MeshRenderer and MeshFilter but keeps its
    /// colliders. Hidden pieces get no mesh but still lose their components.
    /// </summary>
    public void MergePlaforms()
    {
        Dictionary<Material, List<CombineInstance>> cis = new Dictionary<Material, List<CombineInstance>>();

        for (int i = 0; i < Platforms.Count; i++)
        {
            GameObject child = Platforms[i];
            if (!child.activeSelf) continue;
            Renderer renderer = child.GetComponent<Renderer>();
            Material material = renderer.sharedMaterial;

            if (!cis.ContainsKey(material))
                cis.Add(material,new List<CombineInstance>());

            MeshFilter filter = child.GetComponent<MeshFilter>();
            CombineInstance ci = new CombineInstance();
            ci.mesh = filter.sharedMesh;
            // Vertices are baked in world space; the new object starts at the world origin and
            // SetParent keeps its world position, so the baked mesh lines up.
            ci.transform = child.transform.localToWorldMatrix;
            cis[material].Add(ci);
        }
        mergedMeshCount = cis.Count;
          foreach (var item in cis.Keys)
        {
            GameObject go = new GameObject();
            MeshRenderer mr = go.AddComponent<MeshRenderer>();
            MeshFilter mf = go.AddComponent<MeshFilter>();

            mf.sharedMesh = new Mesh();
            // Submeshes are merged into one because each group shares a single material.
            mf.sharedMesh.CombineMeshes(cis[item].ToArray(), true, true);
            mr.sharedMaterial = item;
            go.transform.SetParent(transform);
            // Keeps the merged meshes first among the children, where OnDestroy reads them to free
            // their meshes.
            go.transform.SetAsFirstSibling();
            go.tag = platformString;
        }
        for (int i = 0; i < Platforms.Count; i++)
        {
            // Destroy only takes effect at the end of the frame, so these components still exist
            // until then.
            Destroy(Platforms[i].GetComponent<MeshRenderer>());
            Destroy(Platforms[i].GetComponent<MeshFilter>());
        }
    }

    /// <summary>
    /// Meshes created with new Mesh are not released with their GameObject, so each merged one is
    /// destroyed here by reading the first mergedMeshCount children.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < mergedMeshCount; i++)
        {
            Transform mergedMesh = transform.GetChild(i);
            if(mergedMesh)
            {
                MeshFilter filter = mergedMesh.GetComponent<MeshFilter>();
                if(filter)
                {
                    Destroy(filter.sharedMesh);
                }
            }
        }
    }

    public void buildForEditor()
    {
        // Clears the last build so repeated editor builds do not stack pieces.
        clean();
        if (randomize)
            Randomize();
        buildIt(true);
    }

    /// <summary>
    /// Only flat runs get one master collider. Mountain runs keep each piece's own collider.
    /// </summary>
    public void generateMasterCollider()
    {
        if (mountainType == MountainType.None)
        {
            FitColliderToChildren(gameObject);
            // The results include this object's own collider, so every box is turned off here and
            // the needed ones are enabled again below.
            BoxCollider[] doubleColliders = GetComponentsInChildren<BoxCollider>();
            foreach(BoxCollider collider in doubleColliders)
            {
                collider.enabled = false;
            }

            if (isBuilding && buildWrapper != null)
            {
                BoxCollider buildingCollider = buildWrapper.getMainCollider();
                if(buildingCollider)
                {
                    Vector3 center = buildingCollider.center;
                    // Moves the building's box down by buildingBoxHeightDiff, which is 2 units
                    // with the default of -2.
                    center.y += buildingBoxHeightDiff;
                    buildingCollider.center = center;
                    buildingCollider.enabled = true;
                }
            }

            if (withBackBuilding && backBuilding != null)
            {
                BoxCollider buildingCollider = backBuilding.getMainCollider();
                if (buildingCollider)
                {
                    buildingCollider.enabled = true;
                }
            }
            
            BoxCollider collider1 = GetComponent<BoxCollider>();
            collider1.enabled = true;
        }
    }

    /// <summary>
    /// Sets the parent BoxCollider to the world bounds of the child colliders. It leaves out the
    /// parent's own box, the back building's main box and, for buildings, boxes whose parent name
    /// starts with BuildingWrapper. Adds a BoxCollider if the object has none.
    /// </summary>
    void FitColliderToChildren(GameObject parentObject) {   
        BoxCollider boxCollider = parentObject.GetComponent<BoxCollider>(); 

        if (boxCollider == null) {
            boxCollider = parentObject.AddComponent<BoxCollider>();
        }

        boxCollider.center = Vector3.zero;
        boxCollider.size = Vector3.zero; //avoid changing bounds
 
        Bounds bounds = new Bounds(Vector3.zero , Vector3.zero);
        bool encapsulated = false;

        BoxCollider newDoubleBoxCollider = null;
        if (backBuilding)
        {
            newDoubleBoxCollider = backBuilding.getMainCollider();
        }

        BoxCollider[] childBoxColliders = parentObject.GetComponentsInChildren<BoxCollider>();
        foreach (BoxCollider childBoxCollider in childBoxColliders) {
            if (childBoxCollider != boxCollider && childBoxCollider != newDoubleBoxCollider) {
                // Uses nameof, so this matches any collider whose direct parent's name begins with
                // the BuildingWrapper type name.
                if (isBuilding && childBoxCollider.gameObject.transform.parent.name.StartsWith(nameof(BuildingWrapper),StringComparison.Ordinal))
                    continue;
                if (encapsulated) {
                    bounds.Encapsulate(childBoxCollider.bounds);
                }
                else {
                    bounds = childBoxCollider.bounds;
                    encapsulated = true;
                }
            }
        }

        if(encapsulated)
        {
            // double collider for anti propulsion at joins
            if (doubleColliderSize)
            {
                // Keeps the top and pushes the bottom down by a full height: center y 0 and height
                // 2 (top 1, bottom -1) become center -1 and height 4 (top 1, bottom -3).
                bounds.center = new Vector3(bounds.center.x, bounds.center.y - bounds.size.y / 2, bounds.center.z);
                bounds.size = new Vector3(bounds.size.x, bounds.size.y * 2, bounds.size.z);
            }

            // The center is set to a world-space offset from the object's position.
            boxCollider.center = bounds.center - parentObject.transform.position;
            boxCollider.size = bounds.size;
        }
        else
        {
            // With no child boxes the collider is left at zero size.
            boxCollider.center = Vector3.zero;
            boxCollider.size = Vector3.zero;
        }

        boxCollider.enabled = true;
    }

    /// <summary>
    /// Returns the size of the bounds of all active child renderers. The bounds start at the
    /// object's position, so that point is always inside. Deactivate is called on the front
    /// hologram, the building's hologram and the back building before measuring, and Activate
    /// after.
    /// </summary>
    public Vector3 calculateSize()
    {

        Renderer holoRenderer = null;
        if (withFrontHologram && frontHolo)
        {
            holoRenderer = frontHolo.GetComponent<Renderer>();
            holoRenderer.Deactivate();
        }

        Renderer buildingRenderer = null;
        if (isBuilding && buildWrapper)
        {
            Hologram frontHolo = buildWrapper.frontHolo;
            if (frontHolo)
            {
                buildingRenderer = frontHolo.GetComponent<Renderer>();
                
                buildingRenderer.Deactivate();
            }
        }

        Renderer backBuildingRenderer = null;
        if (backBuilding)
        {
            backBuildingRenderer = backBuilding.GetComponent<Renderer>();
            backBuildingRenderer.Deactivate();
        }


        Bounds fullBounds = new Bounds(transform.position, Vector3.zero);


        // Passing false leaves out renderers on inactive objects, such as hidden opening or
        // closing pieces.
        var renderers = GetComponentsInChildren<Renderer>(false);
        foreach (Renderer r in renderers)
        {
            fullBounds.Encapsulate(r.bounds);

        }

        // Here frontHolo is the field again, since the local of the same name above is out of
        // scope.
        if(holoRenderer && frontHolo)
        {
            holoRenderer.Activate();
        }
        if (buildingRenderer)
        {
            buildingRenderer.Activate();
        }
        if (backBuildingRenderer)
        { 
            backBuildingRenderer.Activate();
        }

        return fullBounds.size;
    }

    public float getRamp2PositionY()
    {
        if(ramp2)
            return ramp2.transform.position.y;

        // Sentinel returned when the platform has not been built.
        return -999;
    }

    public Vector3 getRamp2Position()
    {
        Vector3 vect = Vector3.zero;
        if(ramp2)
        {
            // For a turn, the point is moved to the far edge of the turn piece's collider along
            // the track's sideways axis. Example with size.x 10 and center.x 1: turnSize is 6, so
            // TurnRight moves z by -6 and TurnLeft by +6.
            if (ramp2Type == SideType.TurnLeft || ramp2Type == SideType.TurnRight)
            {
                float turnSize = 0;
                BoxCollider ramp2Collider = null;

                if (ramp2.GetComponent<BoxCollider>())
                {
                    ramp2Collider = ramp2.GetComponent<BoxCollider>();
                }

                if (ramp2Collider != null)
                {
                    if (isVertical)
                    {
                        turnSize = ramp2Collider.size.z / 2 + ramp2Collider.center.z;
                    }
                    else
                    {
                        turnSize = ramp2Collider.size.x / 2 + ramp2Collider.center.x;
                    }
                }

                vect = ramp2.transform.position;
                if (isVertical)
                {
                    vect.x += turnSize;
                }
                else
                {
                    vect.z += turnSize * (ramp2Type == SideType.TurnRight ? -1 : 1);
                }
            }
            else
                vect = ramp2.transform.position;
        }
        // Returns Vector3.zero when there is no closing piece.
        return vect;
    }

    public void clean()
    {
        // Children are collected before any are destroyed, so the transform is not enumerated
        // while it changes.
        List<GameObject> children = new List<GameObject>();
        foreach(Transform child in transform)
            children.Add(child.gameObject);
        children.ForEach(child => Destroy(child));
        Platforms.Clear();
        // Reset so that OnDestroy does not read children that are about to be removed.
        mergedMeshCount = 0;

        // Assumes the object already has a BoxCollider; it is shrunk to nothing until the next
        // build.
        BoxCollider collider1 = GetComponent<BoxCollider>();
        collider1.center = Vector3.zero;
        collider1.size = Vector3.zero;
    }


    public void setAsFirstPlatform(int maxPlatformLength)
    {
        // These fields are written directly instead of through setIsBuilding, so no ramp type,
        // mountain or back building is rolled.
        if (GenericSingleton<MainLoop>.Instance.tutorialIsInProgress())
        {
            isFirstTutorialPlatform = true;
            length = 4;
            isBuilding = true;
            withSpeedArrow = false;
            buildingRampType = BuildingRampType.None;
            // Keeps the tutorial's first platform to an index below 4, using 2 for anything
            // higher.
            if (PlatformIndex >= 4)
                PlatformIndex = 2;
        }
        else
            isFirstPlatform = true;
    }
    public void setAsSecondTutorialPlatform(int maxPlatformLength)
    {
        if (GenericSingleton<MainLoop>.Instance.tutorialIsInProgress())
        {
            isSecondTutorialPlatform = true;
            // Example: maxPlatformLength 12 gives length 8.
            length = maxPlatformLength/2 + 2;
            isBuilding = true;
            withSpeedArrow = false;
            buildingRampType = BuildingRampType.Both;

            ramp1Type = SideType.Down;
            ramp2Type = SideType.NoRamp;
        }
    }

    public void setAsThirdTutorialPlatform(int maxPlatformLength)
    {
        if (GenericSingleton<MainLoop>.Instance.tutorialIsInProgress())
        {
            isThirdTutorialPlatform = true;
            // Integer division, e.g. 12 gives 4; values under 3 give 0, and then the middle loop
            // places no pieces.
            length = maxPlatformLength / 3;
            isBuilding = true;
            withSpeedArrow = false;
            buildingRampType = BuildingRampType.EndOnly;

            ramp1Type = SideType.NoRamp;
            ramp2Type = SideType.Up;
        }
    }

    public void setAsDistrict()
    {
        isDistrict = true;
        length = 7;
        // isDistrict is already set here, so setIsBuilding clears the mountain. Its random ramp
        // choice is then replaced with EndOnly.
        setIsBuilding(true);
        buildingRampType = BuildingRampType.EndOnly;
    }
}
