/*
 * Builds a city as a run of lines along x, each either a crossing-road gap or a strip of randomly
 * placed buildings in depth rows along z. Start builds the whole city once if the current game
 * config enables it, first destroying everything tagged "Level". After that, Update adds one line
 * at the far end each time Config reports a new removed line index. Shared counters keep the
 * highest line built, the last placed object and the crossing-road progress, so each new line
 * keeps its spacing from what already exists.
 */
using UnityEngine;

public class LevelBuilder : MonoBehaviour
{
	public float blockBorder;

	[Space(10)]
	[Header("First Row")]
	public float firstRowDensity;

	/// <summary>
	/// Each tracker uses -1 to mean nothing yet, and init restores that state before a rebuild.
	/// </summary>
	int lastLineRemoved;
	int lastLineCreated;
	int lastBlockCreatedIndex;
	/// <summary>
	/// Crossing-road progress is -1 when no crossing is under way; otherwise it counts the lines of
	/// the current crossing.
	/// </summary>
	int isCrossingRoad;
	GameObject lastBlockCreated = null;

	[Header("Parameters")]
	public int cityLenth = 100;
	public int cityRightBlocks = 3;
	public float lFactor = 5.0f;
	public float firstRowMaxHeight = 6;

	[Header("Second Row")]
	public float secondRowDensity = .5f;
	public float secondRowMaxHeight = 8;

	[Header("Front city")]
	public int frontCityDepth = 50;
	public float frontDensity = .3f;
	public float frontMaxHeight = 10;
	public float frontMaxHeightBack = 25;

	[Header("Main Road")]
	public int mainRoadDepth = 3;

	[Header("City Below the camera")]
	public int belowDepth = 4;
	public float belowDensity = 0.9f;
	public float belowMaxHeight = 7;

	[Space(10)]
	[Header("Roads To Cross")]
	public float CrossingRoadDensity = .1f;
	public int CrossingRoadDepth = 2;

	private void init()
	{
        lastLineRemoved = -1;
		lastLineCreated = -1;
		lastBlockCreated = null;
		lastBlockCreatedIndex = -1;
		isCrossingRoad = -1;
	}

	// Use this for initialization
	void Start ()
	{
		if(GameLoader.CurrentGameConfig.cityEnabled){
			buildLevel();
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Zero is ignored, and only a change in the removed index triggers work, so at most one
		// line is appended per frame.
		if(Config.LineIndexRemoved > 0 && Config.LineIndexRemoved != lastLineRemoved){
			lastLineRemoved = Config.LineIndexRemoved;
			buildLevelLine(lastLineCreated+1, false);
		}
	}

	public void cleanLevel() {
        init();
        GameObject[] gos = GameObject.FindGameObjectsWithTag("Level");
        foreach (GameObject go in gos) {
            Destroy(go);
        }
	}

	public void buildLevel() {
		cleanLevel();

		for (int i = 0; i < cityLenth + cityRightBlocks; i++) {		
			buildLevelLine(i, true);
		}
	}

    private void buildCarLine(float posi, float height, bool direction, float lineDepth) {
		for (int i = 0; i < cityLenth; i++) {
            // Integer Random.Range excludes the upper bound, so Car_1 to Car_8 are picked.
            var randomCar = Random.Range(1, 9);
            // Index mainRoadDepth + belowDepth lands at z zero, matching the building grid.
            var posj = (1 + blockBorder) * (i - mainRoadDepth - belowDepth);
            var prefab = Resources.Load("Prefabs/Cars/Car_" + randomCar);
			GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.position = new Vector3(posi, height, posj);
			var carComponent = go.GetComponent<Car>();
			if(carComponent){
				carComponent.setDirection(direction);
				carComponent.lineDepth = lineDepth;
			} else {
				Debug.Log("Error: Car_" + randomCar);
			}
		}
	}

	private void buildLevelLine(int i, bool isInit) {

		GameObject go = null;

		float posi = (1 + blockBorder) * (i - cityRightBlocks);

		// The rows are below-camera, main road, first row, second row, then front city, so the
		// defaults give 4 + 3 + 2 + 50 = 59.
		int cityDepth = belowDepth + mainRoadDepth + 1+1 + frontCityDepth;

        // Once a crossing has started it continues regardless of chance. With CrossingRoadDepth 2
        // the counter runs 0, 1, 2, 3 and then resets to -1, so a crossing spans four lines, and
        // the resetting line still takes this branch.
        if(isCrossingRoad >= 0 || Random.Range (0f, 1f) <= CrossingRoadDensity){
			isCrossingRoad = isCrossingRoad+1;
			if(isCrossingRoad > CrossingRoadDepth){
				isCrossingRoad = -1;
			}

            Object originalBlock = Resources.Load("Prefabs/Building Block");
            go = Instantiate(originalBlock, Vector3.zero, Quaternion.identity) as GameObject;
            go.transform.position = new Vector3(posi, 0, cityDepth);
			// The block is scaled to zero so nothing shows, yet it still carries the line index
			// and becomes the last created object that later lines are positioned from.
			go.transform.localScale = new Vector3(0, 0, 0);

			BoxCollider bc = go.GetComponent<BoxCollider>();
			if(bc){
				bc.isTrigger = false;
			}
			var lo = go.GetComponent<LevelObject>();
			if(lo){
				lo.LineIndex = i;
			}
			// Integer division means that with depth 2 the lane goes on the line where the counter
			// is 2.
			if(isCrossingRoad == 1+CrossingRoadDepth /2){
                Object carLane = Resources.Load("Prefabs/Cars/CarLane");
				GameObject goc = Instantiate(carLane, Vector3.zero, Quaternion.identity) as GameObject;
                goc.transform.position = new Vector3(posi, 0.4f, -4 * belowDepth);
				var carLaneComponent = goc.GetComponent<CarLane>();
				if(carLaneComponent){
	                carLaneComponent.lineDepth = cityDepth + belowDepth;
				}
				lo = carLaneComponent.GetComponent<LevelObject>();
				if(lo){
					lo.LineIndex = i;
				}
			}

		} else {
			for (int j = 0; j < cityDepth; j++) {
            	float densityOfBuild, maxHeight;
				bool isNotFloor = false;
				bool isCustom = false;
                
                if (j >= belowDepth && j < belowDepth + mainRoadDepth) {
                    continue;
                } else {
// j 							mainRoadDepth+1						  frontCityDepth
// |0					|belowDepth	mainRoadDepth |					cityDepth
// |belowDensity	  ^^|||||^^|	0				|firstRowD		secondRowD|frontCityDepth
					if (j < belowDepth) {
	                    //Below cam
						densityOfBuild 	= belowDensity;
						maxHeight 		= belowMaxHeight;
	                } else if (j < belowDepth + mainRoadDepth+1) {
						///MAIN
						densityOfBuild = firstRowDensity;
						maxHeight 		= firstRowMaxHeight;
						// Only the single row right after the road, j = 7 with defaults, takes
						// this case, and it uses the custom prefab.
						isNotFloor = true;
						isCustom = true;
	                } else if (j < belowDepth + mainRoadDepth+1+1) {
						//second cityDepth
						densityOfBuild = secondRowDensity;
						maxHeight 		= secondRowMaxHeight;
					} else if (!GameLoader.CurrentGameConfig.frontCityEnabled){
                        // last remains empty
                        continue;
                    } else {
						//front cityDepth
						densityOfBuild = frontDensity;
						// Height grows with depth. With defaults (10, 25, cityDepth 59), j = 9
						// gives 10 + (int)(15 times e^0.15, about 17.5) − 25 = 2, and j = 58 gives
						// 10 + 40 − 25 = 25.
						maxHeight 		= Mathf.Min(frontMaxHeight, frontMaxHeightBack) + (int) (Mathf.Abs(frontMaxHeightBack-frontMaxHeight) * Mathf.Exp((float)j/cityDepth)) - frontMaxHeightBack;
					}
				}

                if (Random.Range(0f, 1f) <= densityOfBuild) {
                    Object buildingBlock;
					float height = 0;
                    // The integer range excludes its upper bound, so floors run from 1 to
                    // (int)maxHeight minus one.
                    int floors = Random.Range(1, (int) maxHeight);
					bool isBW = false;
					if(isCustom){
                    	buildingBlock = Resources.Load("Prefabs/Custom Building");
					} else {
                    	buildingBlock = Resources.Load("Prefabs/BuildingWrapper");
						isBW = true;
						height = Random.Range(1, maxHeight);
					}
                    go = Instantiate(buildingBlock, Vector3.zero, Quaternion.identity) as GameObject;
					if(!isInit && lastBlockCreated != null){
			            Vector3 vector = lastBlockCreated.transform.position;
						// A non-initial line takes x from the last created object's current
						// position plus the spacing for the lines between them, so it stays
						// aligned even if existing objects have moved.
						posi = vector.x + (1 + blockBorder) * (i - lastBlockCreatedIndex);
					}
					if(isNotFloor){
						if(isBW){
	                    	go.transform.position = new Vector3(posi, 0, (1 + blockBorder) * (j - mainRoadDepth - belowDepth));
						} else {
	                    	// Height is still zero for custom buildings, so y is zero and only x
	                    	// is stretched by lFactor.
	                    	go.transform.position = new Vector3(posi*lFactor, height/2, (1 + blockBorder) * (j - mainRoadDepth - belowDepth));
							if(!isCustom){
	                    		go.transform.localScale = new Vector3(1*lFactor, height, 1);
							}
						}
					}
					else
					{
						go.transform.position = new Vector3(posi, 0, (1 + blockBorder) * (j - mainRoadDepth - belowDepth));
						if(!isCustom && !isBW){
	                    	go.transform.localScale = new Vector3(1, height, 1);
						}
					}
					if(isCustom){
		                CustomBuilding cb= go.GetComponent<CustomBuilding>();
						if(cb){
							cb.numberOfFloors = floors;
						}
					}
					if(isBW){
		                BuildingWrapper bw= go.GetComponent<BuildingWrapper>();
						if(bw){
							bw.nbFloors = floors;
						}
						float scale = 0.04f;
						go.transform.localScale = new Vector3(scale, scale, scale);
					}
					var lo = go.GetComponent<LevelObject>();
					if(lo){
						lo.LineIndex = i;
					}
				}
			}
		}
		if(i > lastLineCreated) {
			lastLineCreated = i;
		}
		// A line where nothing was placed leaves the previous anchor in place, and the index
		// difference in the x formula covers the gap.
		if (go != null) {
			lastBlockCreated = go;
			lastBlockCreatedIndex = i;
		}
	}
}
