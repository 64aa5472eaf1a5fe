/*
 * Builds a world along the X axis: a root WORLD object holding a row of city segments and a chain
 * of level segments, each placed where the previous one ended. Two cursors, cityPos and levelPos,
 * move forward by the previous segment's realDistance. Level segments also pass height, last
 * platform, warp, vertical and secondary positions through private fields that each new segment
 * reads and writes back. initWorld resets these cursors, and resetFullWorld destroys the prior
 * root before rebuilding. The manager also puts the player on the first or latest level segment
 * and builds a separate menu platform.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SegmentsManager : MonoBehaviour {

	public GameObject playerObj;
	/// <summary>
	/// Set by createMenuScene to the index of the platform it builds; being static, it is shared by
	/// all instances.
	/// </summary>
	public static int menuPlatformIndex = 1;

	[Header("Districts")]
	public float districtDistance = 160;

	//--------------
	[Header("Prefabs")]
	public GameObject prefab_CitySegment;
	public GameObject prefab_LevelSegment;
	public GameObject prefab_Platform;
	public GameObject prefab_MenuSceneVFX;

	public WideFloor prefab_WideFloor1;
	public WideFloor prefab_WideFloor2;


	//-------------
	[Header("Initial Player Position")]

	public float minLevelsY = 10;
	public float maxLevelsY = 60;
	public float playerInitHighOnFirstPlateform = 4;
	public float playerInitXOnFirstPlateform = 12;
	public Vector3 intialCityPosition = new Vector3(-100, 0, 0);

	private int cityIndex = 0;//state  machine, used to know the current typein the iteration
	private int levelIndex = 0;//state  machine, used to know the current typein the iteration
	/// <summary>
	/// City cursor: starts at intialCityPosition and moves right by cityLastDistX before each city
	/// segment is placed.
	/// </summary>
	private Vector3 cityPos;
	private Vector3 levelPos;
	private float cityLastDistX = 0;
	private float levelLastDistX = 0;
	private float levelLastPosY = 0;
	private float levelLastPosZ = 0;
	/// <summary>
	/// Count of level segments built since initWorld, starting at 1; the values 1 and 2 flag the
	/// first and second segment of a level.
	/// </summary>
	private int segmentIndexInLevel = 1;
	private Platform levelPreviousPlatform = null;
	private Vector3 levelFirstPos;
	private Vector3 levelLastPos;
	private bool levelPreviousWasWarp = false;
	private bool levelPreviousWasVertical = false;
	private List<Vector3> levelPreviousSecondariesPositions = null;

	/// <summary>
	/// Static, so every manager shares it; buildCity replaces it, and each new segment is parented
	/// to it.
	/// </summary>
	private static GameObject rootObject = null;
	private GameObject previousWorld;

	public static List<Transform> RoofTopHolders = new List<Transform>();
	public static List<CitySegment> CitySegments = new List<CitySegment>();

	// Use this for initialization
	void Start() {
		initWorld();
		buildCity();
	}

	public void initWorld () {
		cityIndex = 0;
		levelIndex = 0;
		cityPos = intialCityPosition;
		levelPos = Vector3.zero;
		cityLastDistX = 0;
		levelLastDistX = 0;
		levelLastPosY = 0;
		levelLastPosZ = 0;
		segmentIndexInLevel = 1;
		levelPreviousWasWarp = false;
		levelPreviousWasVertical = false;

		levelPreviousPlatform = null;
		levelPreviousSecondariesPositions = null;

		prefab_WideFloor1.initWorld();
		prefab_WideFloor2.initWorld();
	}

	/// <summary>
	/// Destroying previousWorld removes the city and level segments parented to it; the menu
	/// platform is not parented there and is left alone.
	/// </summary>
	public void resetFullWorld (bool andBuildOnlyCity) {
		if (previousWorld) {
			LevelSegment.tutorialTriggers.Clear();
			Destroy(previousWorld);
			previousWorld = null;
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
		}

		initWorld();
		if (andBuildOnlyCity) {
			StartCoroutine( builOnlyCity());
		} else {
			StartCoroutine ( buildAll());
		}
	}

	public IEnumerator buildAll() { //used for menu and reset map

		// Both builds run before the single yield, so the whole world is created inside the
		// StartCoroutine call.
		buildCity();
		buildLevels(true);

		yield return null;
	}

	public IEnumerator builOnlyCity() { //only for second start and after
		buildCity();
		yield return null;
	}

	public IEnumerator builOnlyLevels(bool firstLevel) { //used for first start
		buildLevels(firstLevel);
		yield return null;
	}

	public void buildFirstLevelsNow () {
		StartCoroutine( builOnlyLevels(true));
	}

	private void buildCity () {
		rootObject = new GameObject("WORLD");
		previousWorld = rootObject;
		CitySegments.Clear();
		if (GameLoader.CurrentGameConfig.cityEnabled) {
			// cityLastDistX is still 0 for the first call, so the first segment sits at
			// intialCityPosition and each later one starts where the previous realDistance ends,
			// e.g. -100, then 60 if that segment is 160 long.
			builtNewCitySegmentsAsyncrhonous();
			builtNewCitySegmentsAsyncrhonous();
			builtNewCitySegmentsAsyncrhonous();
		}
	}

	private void buildLevels (bool isFirstLevel) {
		// The float Random.Range picks a start height between minLevelsY and maxLevelsY; the
		// tutorial case fixes it at half of maxLevelsY, which is 30 with the default 60.
		levelLastPosY = UnityEngine.Random.Range(minLevelsY, maxLevelsY);
		if (isFirstLevel && MainLoop.Instance.tutorialIsInProgress()) {
			levelLastPosY = maxLevelsY * 0.5f; //always choose same height for first tutorial/start
		}

		//make all merged to hide
		if (GameLoader.CurrentGameConfig.MergeMeshCity) {
			CitySegments.Each((x, i) => { 
				x.isFirstRun = true;
				x.DestroyPrevious(-1);
			});
		}

		// This coroutine has no delay, so it runs up to its first yield inside StartCoroutine, and
		// levelFirstPos is already set when changePlayerPosition reads it.
		builtNewLevelSegments();

		if (isFirstLevel) {
			changePlayerPosition(false);
		}
		// The delays of 0.1 s and 0.2 s make the two later segments read the cursor in order, each
		// after the previous one has written it back.
		builtNewLevelSegments_InCoroutine(1);
		builtNewLevelSegments_InCoroutine(2);		
	}


	//City

	private bool cityAsynchronous = false;

	public void builtNewCitySegmentsAsyncrhonous() {
		cityAsynchronous = true;
		builtNewCitySegments_private();
	}

	public void builtNewCitySegments() {
		cityAsynchronous = false;
		builtNewCitySegments_private();				
	}

	public void builtNewCitySegments_private() {
		cityPos = new Vector3 ( cityPos.x + cityLastDistX, cityPos.y, cityPos.z);

		GameObject segmentObj = Instantiate(prefab_CitySegment, cityPos, Quaternion.identity);
		segmentObj.transform.parent = rootObject.transform;
		segmentObj.transform.position = segmentObj.transform.localPosition;
		CitySegment segment = segmentObj.GetComponent<CitySegment>();
		if (segment) {
			segment.Asynchronous = cityAsynchronous;
			segment.buildIt(false);
			// Only a found CitySegment updates the gap; if none is found, the next segment reuses
			// the last distance.
			cityLastDistX = segment.realDistance;
		}
	}

	public void RepositionCity(GameObject city) {
		// Moves an existing city object to the next slot using the last stored distance;
		// cityLastDistX is not changed here.
		cityPos = new Vector3 ( cityPos.x + cityLastDistX, cityPos.y, cityPos.z);
		city.transform.position = cityPos;
	}

	//Level

	public void builtNewLevelSegments() {
		StartCoroutine(builtNewLevelSegments_private(true));

	}

	public void builtNewLevelSegments_InCoroutine(int delay = 0) {
		StartCoroutine(builtNewLevelSegments_private(false, delay));
	}
	public IEnumerator builtNewLevelSegments_private(bool synchronous, int delay = 0) {

		if (delay > 0) {
			yield return new WaitForSeconds(0.1f * delay); //to make sure all players on start are distributed
		}

		// levelPos.y never changes; height goes to the segment through currentPosY instead, while
		// Z follows the previous segment's lastPosZ.
		levelPos = new Vector3 ( levelPos.x + levelLastDistX, levelPos.y, levelLastPosZ);


		GameObject segmentObj = Instantiate(prefab_LevelSegment, levelPos, Quaternion.identity);
		segmentObj.transform.parent = rootObject.transform;
		segmentObj.transform.position = segmentObj.transform.localPosition;
		LevelSegment level = segmentObj.GetComponent<LevelSegment>();
		if (level) {

			// The hand-over state is pushed into the segment, which may change it during buildIt,
			// and is read back below so the next segment continues from it.
			level.currentPosY = levelLastPosY;
			level.previousPlatform = levelPreviousPlatform;
			level.previousWasWarp = levelPreviousWasWarp;
			level.previousWasVertical = levelPreviousWasVertical;
			level.lastSecondariesPositions = levelPreviousSecondariesPositions;
			if (segmentIndexInLevel == 1) {
				level.isFirstSegmentOfLevel = true;
			} else 	if (segmentIndexInLevel == 2) {
				level.isSecondSegmentOfLevel = true;
			}
			level.buildIt(false, synchronous);
			levelLastDistX = level.realDistance;
			levelLastPosZ = level.lastPosZ;

			if (segmentIndexInLevel == 1) {
				levelFirstPos = level.firstPos;
			}
			// Keeps the latest segment's first position, which changePlayerPosition uses as the
			// respawn point.
			levelLastPos = level.firstPos;
			segmentIndexInLevel++;
		}
		if (level) {
			levelLastPosY = level.currentPosY;
			levelPreviousPlatform = level.previousPlatform;
			levelPreviousWasWarp = level.previousWasWarp;
			levelPreviousWasVertical = level.previousWasVertical;
			levelPreviousSecondariesPositions = level.lastSecondariesPositions;
		}

		yield return null;
	}

	public void changePlayerPosition(bool isRespawn) {
		if (playerObj) {
			var pos = levelFirstPos;
			if (isRespawn) {
				pos = levelLastPos;
			}
			// Example: pos (0, 30, 5) with the defaults 4 and 12 puts the player at (12, 34, 5).
			float realHigh = 
				pos.y + playerInitHighOnFirstPlateform;
			playerObj.transform.position = 
				new Vector3(pos.x + playerInitXOnFirstPlateform, realHigh, pos.z);
		}
	}
		
	GameObject menuPltObj;

	public void createMenuScene() {
		// The menu platform sits away from the city cursor: 60 up, 32 further in Z and 10 back in
		// X.
		Vector3 pos = cityPos;
		pos.y += 60;
		pos.z += 32;
		pos.x -= 10;

		menuPltObj = Instantiate(prefab_Platform, pos, Quaternion.identity);
		Platform platform = menuPltObj.GetComponent<Platform>();
		// The integer Random.Range excludes its max, so each ramp gets one of the SideType values
		// 0 to 3.
		platform.ramp1Type = (Platform.SideType) UnityEngine.Random.Range(0,4);
		platform.ramp2Type = (Platform.SideType) UnityEngine.Random.Range(0,4);
		platform.length = 5;
		platform.randomizeType();
		platform.mountainType = Platform.MountainType.None;
		platform.isBuilding = false;
		SegmentsManager.menuPlatformIndex = platform.PlatformIndex;
		platform.withSpeedArrow = false;
		platform.withBackBuilding = false;
		platform.ForceNoBackBuilding = true;
		platform.buildIt(false);
		// Shifts the built platform left by half its size so that pos is its centre in X; the VFX
		// and the player are then placed at pos.
		platform.transform.position = new Vector3 (pos.x - platform.calculateSize().x/2, pos.y, pos.z);

		GameObject vfxObj = Instantiate(prefab_MenuSceneVFX, pos, Quaternion.identity);
		vfxObj.transform.parent = platform.transform;

		StartCoroutine(movePlayerOneMenuSceneSafely(pos));
	}

	public IEnumerator movePlayerOneMenuSceneSafely (Vector3 pos) {

		if (playerObj) {
			var rb = playerObj.GetComponent<Rigidbody>();
			if (rb) {
				// The body stays kinematic during the teleport and for two frames plus the end of
				// a frame, keeping physics from acting on it mid-move.
				rb.isKinematic = true;
			}
			playerObj.transform.position = pos;
			yield return null;
			yield return null;
			yield return new WaitForEndOfFrame();			
			if (rb) {				
				rb.isKinematic = false;
			}
		}

	}

	public void removeMenuScene() {
		if (menuPltObj) {
			Destroy(menuPltObj);
		}
	}
}
