/*
 * Builds one strip of procedural city as children of this object and later fuses its building
 * pieces into a few large meshes. buildIt lays out a grid from shared static column and row rules
 * and spawns buildings and car lanes per cell. FixedUpdate hands the segment back to the segment
 * manager once it scrolls past Config.killX. When mesh merging is on, LateUpdate indexes every
 * leaf piece by material through GenerateCombineInstance. Then, while the player runs, it starts
 * MergeItems, which builds merged meshes, removes the previous batch through DestroyPrevious and
 * strips the replaced renderers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class CitySegment : MonoBehaviour
{
	[Header("Main Road")]
	public int mainRoadDepth = 0;

	[Space(10)]
	[Header("Details")]
	public float folliageDensity = 1.0f;

	[Header("Creation")]
	public bool Asynchronous = false;

	[Space(10)]

	[Header("Variables")]
	public static int numberOfBuildingsX = 20;
	public static int numberOfBuildingsZ = 20;
	/// <summary>
	/// Shared by every segment: each entry holds a column's block size in x, its start offset in y
	/// (the running sum of earlier block sizes only), its sidewalk in z and its street in w; world
	/// positions scale these by 3.
	/// </summary>
	public static Vector4[] cityRuleArrayX;
	public static Vector4[] cityRuleArrayZ;
	/// <summary>
	/// Start of the last column plus its sidewalk and street, set by buildIt; FixedUpdate adds it
	/// to the local x to tell when the segment has scrolled out.
	/// </summary>
	public float realDistance = 0;

	//Transform Cached to Avoid GetComponent<>
	private Transform m_transform;

	private bool IsMerged = false;
	/// <summary>
	/// Set while a MergeItems pass runs so LateUpdate does not start another; cleared at the end of
	/// the pass or on an exception.
	/// </summary>
	private bool IsMerging = false;

	public float distance = 200;
	public float depth = 250;

	[Header ("City Size")]
	public int blockDistances = 14;
	public int maxBlockDistances = 38;
	public int streetSizeX = 2;
	public int streetSizeZ = 2;
	public int sidewalkSizeX = 2;
	public int sidewalkSizeZ = 2;
	public int streetSizeXmax = 2;
	public int streetSizeZmax = 2;
	public int sidewalkSizeXmax = 2;
	public int sidewalkSizeZmax = 2;

	[Space(10)]
	[Header ("Global")]
	public float MaxHeightFactor = 1.0f;

	[Header ("First Row")]
	public float firstRowDensity = 0.9f;
	public float firstRowMaxHeight = 60;
	[Header ("Second Row")]
	public float secondRowDensity = 0.9f;
	public float secondRowMaxHeight = 80;


	[Header ("Front city")]
	public float frontDensity = 0.8f;
	public float frontMaxHeight = 100;
	public float frontMaxHeightBack = 250;

	[Header ("City Below the camera")]
	public int belowDepth = 2;
	public float belowDensity = 0.8f;
	public float belowMaxHeight = 70f;

	[Header ("Cars")]
	public float carLaneCrossingDensity = 0.4f;
	public float carFirstLaneY = 1;
	public bool isFirstRun = true;


	public List<GameObject> DisabledBuildingsUnderSegment = new List<GameObject> ();

	/// <summary>
	/// Suffix for the Merge{0} names; each pass bumps it, names its new meshes with the new value
	/// and then deletes those carrying the old one.
	/// </summary>
	private int MergeId = 0;

	public bool InitiateMerge = true;

	private bool isCombineInstanceGenerated = false;
	/// <summary>
	/// One slot per material, filled by AddToCombineInstance; it starts with 30 slots and grows by
	/// one when a new material finds no empty slot.
	/// </summary>
	private CitySegmentCombineInstanceStruct [] CombInstance = new CitySegmentCombineInstanceStruct[30];
	private static string mergeFormat = "Merge{0}";

	void Awake()
	{
		DistrictManager.changeCity (this);
		m_transform = transform;
	}

	void OnDestroy()
	{
		if(DisabledBuildingsUnderSegment != null)
		{
			DisabledBuildingsUnderSegment.Clear ();
		}
		DisabledBuildingsUnderSegment = null;
		CombInstance = null;
	}

	void LateUpdate(){

		// The piece index is built and the segment registered with SegmentsManager in the same
		// frame; a merge is only tried while the player is running.
		if (GameLoader.CurrentGameConfig.MergeMeshCity) {

			if (!isCombineInstanceGenerated) {
				GenerateCombineInstance ();
				SegmentsManager.CitySegments.Add (this);
			}

			if ((GenericSingleton<MainLoop>.Instance.IsPlayerRunning)) {
				try{
					if (!IsMerging && InitiateMerge && isCombineInstanceGenerated) {
						DoMerge();
					}
				}catch (Exception ex)
				{
					Debug.Log (ex.Message);
					StopCoroutine (MergeItems ());
					IsMerging = false;
					InitiateMerge = false;
					IsMerged = false;
					isCombineInstanceGenerated = false;
				}
			}
		}
	}

	void FixedUpdate()
	{
		// Once the segment's right edge passes Config.killX, hidden buildings are shown again and
		// IsMerged is cleared when merging is on, so the repositioned segment merges afresh.
		if (m_transform.localPosition.x + realDistance < Config.killX) {
			DisabledBuildingsUnderSegment.Each ((x, i) => x.Activate ());
			IsMerged = !GameLoader.CurrentGameConfig.MergeMeshCity;
			GenericSingleton<Config>.Instance.SegmentManager.RepositionCity (this.gameObject);
		} 
	}

	public void buildForEditor(){
		clean ();
		buildIt (true);
	}

	public void cleanForEditor(){
		// Clearing the shared rules makes the next buildIt on any segment roll a new layout.
		cityRuleArrayX = null;
		cityRuleArrayZ = null;
		clean ();

	}

	public void clean(){
		List<GameObject> allChildren = new List<GameObject>();
		foreach (Transform child in transform) {
			allChildren.Add(child.gameObject);
		}		
		// DestroyImmediate removes the children at once, so the buildIt that follows in
		// buildForEditor starts from an empty hierarchy.
		allChildren.ForEach(child => DestroyImmediate(child));
	}

	public void buildIt(bool fromEditor) {
		DisabledBuildingsUnderSegment.Clear ();


		// The layout is rolled only while the shared arrays are null, so all segments built
		// afterwards reuse the same columns and rows.
		if (cityRuleArrayX == null) {
			// Sized from the minimum block, sidewalk and street sizes, e.g. 200 / (14 + 2 + 2) =
			// 11 entries, and one more for a last block that starts just before the end.
			int buildingMaxNumberX = (int)distance / (blockDistances + sidewalkSizeX + streetSizeX) + 1;
			int buildingMaxNumberZ = (int)depth / (blockDistances + sidewalkSizeZ + streetSizeZ) + 1;
			numberOfBuildingsX = 0;
			numberOfBuildingsZ = 0;
			cityRuleArrayX = new Vector4[buildingMaxNumberX];
			cityRuleArrayZ = new Vector4[buildingMaxNumberZ];
			int z = 0;
			for (float x=0;x<distance;) {
				// Both bounds are ints, so the int overload of Random.Range runs with an exclusive
				// maximum: default blocks are 14 to 37 units and Ceil changes nothing, while equal
				// bounds such as 2 and 2 return 2.
				float blockSize = UnityEngine.Mathf.Ceil(UnityEngine.Random.Range (blockDistances, maxBlockDistances));
				x += blockSize;	
				cityRuleArrayX[z].x = blockSize;
				
				if (z == 0) {
					cityRuleArrayX[z].y = 0;
				}else {
					// Start offsets add up block sizes only, e.g. blocks of 20 and 30 give starts
					// 0, 20 and 50.
					cityRuleArrayX[z].y = cityRuleArrayX[z-1].y + cityRuleArrayX[z-1].x;
				}		
				float sidewalkSize = UnityEngine.Mathf.Ceil(UnityEngine.Random.Range (sidewalkSizeX, sidewalkSizeXmax));
				x += sidewalkSize;	
				cityRuleArrayX[z].z = sidewalkSize;
				
				float streetSize = UnityEngine.Mathf.Ceil(UnityEngine.Random.Range (streetSizeX, streetSizeXmax));
				x += streetSize;	
				cityRuleArrayX[z].w = streetSize;
				
				numberOfBuildingsX ++;
				z++;
			}
			z = 0;
			for (float d=0;d<depth;) {
				float blockSize = UnityEngine.Mathf.Ceil(UnityEngine.Random.Range (blockDistances, maxBlockDistances));
				d += blockSize;		
				cityRuleArrayZ[z].x = blockSize;
				
				if (z == 0) {
					cityRuleArrayZ[z].y = 0;
				}else {
					cityRuleArrayZ[z].y = cityRuleArrayZ[z-1].y + cityRuleArrayZ[z-1].x;
				}		
				float sidewalkSize = UnityEngine.Mathf.Ceil(UnityEngine.Random.Range (sidewalkSizeZ, sidewalkSizeZmax));
				d += sidewalkSize;		
				cityRuleArrayZ[z].z = sidewalkSize;
				
				float streetSize = UnityEngine.Mathf.Ceil(UnityEngine.Random.Range (streetSizeZ, streetSizeZmax));
				d += streetSize;		
				cityRuleArrayZ[z].w = streetSize;
				
				numberOfBuildingsZ ++;
				z++;
			}
		}

		// E.g. a last column starting at 180 with sidewalk 2 and street 2 gives a realDistance of
		// 184.
		realDistance = cityRuleArrayX [numberOfBuildingsX - 1].y + 
					   cityRuleArrayX [numberOfBuildingsX - 1].z + 
					   cityRuleArrayX [numberOfBuildingsX - 1].w;
		
		// belowDepth indexes cityRuleArrayZ just below, so a value past the row count falls back
		// to 1.
		if (belowDepth >= numberOfBuildingsZ)
			belowDepth = 1;

		// Shift subtracted from every building and car lane z; e.g. a row start of 40 with
		// sidewalk 2 and street 2 gives 40 * 3 - 2 - 2 = 116.
		float additionalWidth = cityRuleArrayZ [belowDepth].y * 3.0f -cityRuleArrayZ [belowDepth].w - cityRuleArrayZ [belowDepth].z;

		for (int x=0; x<numberOfBuildingsX; x++)
		{
			for (int z=0; z<numberOfBuildingsZ; z++)
			{		
				float buildingMaxPossibleHeight;
				float probability;
				bool isSkyscraperFront = false;
				
				// Rows are zoned from the front: with belowDepth 2 and mainRoadDepth 0, rows 0 and
				// 1 use the below settings, row 2 the first row, row 3 the second row and rows 4
				// on the front city.
				if (z < belowDepth) {
					probability = belowDensity;
					buildingMaxPossibleHeight = belowMaxHeight;
					isSkyscraperFront = true;
				}
				else if (z < (belowDepth + mainRoadDepth + 1)) {
					probability = firstRowDensity;
					buildingMaxPossibleHeight = firstRowMaxHeight;
				}
				else if (z < (belowDepth + mainRoadDepth + 2)) {
					probability = secondRowDensity;
					buildingMaxPossibleHeight = secondRowMaxHeight;		
				}
				else {
					if(!GameLoader.CurrentGameConfig.frontCityEnabled)
						continue;

					probability = frontDensity;
					int k = numberOfBuildingsZ;
					// Front heights grow with the row: with the defaults 100 and 250 and z/k =
					// 0.5, 100 + (int)(150 * 1.6487) - 250 = 97.
					buildingMaxPossibleHeight = Mathf.Min (frontMaxHeight, frontMaxHeightBack) + 
						(int)(Mathf.Abs (frontMaxHeightBack - frontMaxHeight) * Mathf.Exp (z/(float)k)) - frontMaxHeightBack;
				}
				
				// Each cell is filled with its zone's chance; the location is the block start plus
				// one sidewalk, both scaled by 3.
				if (UnityEngine.Random.Range(0.0f, 1.0f) <= probability) {
					//Offset to bottom Left
					Vector3 location = new Vector3(cityRuleArrayX[x].y * 3 + cityRuleArrayX[x].z * 3, 0,
					                               cityRuleArrayZ[z].y * 3 + cityRuleArrayZ[z].z * 3 - additionalWidth); 			
					
					GameObject buildingObj = GenericSingleton<Config>.Instance.Prefabs.prefab_Building;
					GameObject generatedBuilding = Instantiate(buildingObj, location, transform.rotation); 
					Transform gbTransform = generatedBuilding.transform;
					gbTransform.parent = transform;
					gbTransform.name = string.Format ("Building_ + {0} + _ + {1}", z, x);
					
					float scale = 1f;
					gbTransform.localScale = new Vector3(scale, scale, scale);
					
					// Right after Instantiate the world position equals location, so copying it
					// into localPosition places the building at that offset from the segment.
					gbTransform.localPosition = gbTransform.position;
					BuildingWrapper bd = generatedBuilding.GetComponent<BuildingWrapper>();
					if (bd)
					{		
						bd.buildingWidth = Mathf.FloorToInt(cityRuleArrayX[x].x - (cityRuleArrayX[x].z * 2 + cityRuleArrayX[x].w)); //building width is directly linked to building max width				
						// Each footprint side drops two sidewalks and one street from the block,
						// e.g. 20 - (2 * 2 + 2) = 14.
						bd.buildingDepth = Mathf.FloorToInt(cityRuleArrayZ[z].x - (cityRuleArrayZ[z].z * 2 + cityRuleArrayZ[z].w));
						
						// The int Random.Range excludes its maximum, so floors run from 1 +
						// AdditionalFloors up to one less than the zone height times
						// MaxHeightFactor.
						int randNbFloors = UnityEngine.Random.Range (1 + GameLoader.CurrentGameConfig.AdditionalFloors, (int)(buildingMaxPossibleHeight * MaxHeightFactor));												
						
						bd.nbFloors = randNbFloors;	
						bd.Asynchronous = Asynchronous;	

						// Buildings in the below rows get no panels or bar panels.
						if(isSkyscraperFront)
						{
							bd.panelDensity = 0;
							bd.barPanelDensity = 0;

							bd.withPanels = false;
							bd.withBarPanels = false;
						}

						bd.buildIt();
					}
				}
			}

			if(GameLoader.CurrentGameConfig.carsEnabled)
			{
				// One roll per column: a lane goes half a sidewalk before the column start, at
				// carFirstLaneY and the shared z shift, and its lineDepth is the segment depth.
				if (UnityEngine.Random.Range(0.0f, 1.0f) <= carLaneCrossingDensity) {
					Vector3 location = new Vector3(cityRuleArrayX[x].y * 3 - (cityRuleArrayX[x].z*3/2), carFirstLaneY, 
					                               - additionalWidth); 
					
					GameObject carLaneObj = GenericSingleton<Config>.Instance.Prefabs.prefab_CarLane;
					
					GameObject carLane = Instantiate(carLaneObj, location, Quaternion.identity);						
					
					Transform carLaneTransform = carLane.transform;						
					carLaneTransform.parent = transform;
					carLaneTransform.localPosition = carLaneTransform.position;
					
					CarLane cr = carLane.GetComponent<CarLane>();
					if (cr) {
						cr.lineDepth = (int)depth;
					}						
				}
			}
		}
	}
	
	/// <summary>
	/// The flag is raised before the coroutine starts, and the coroutine spends its first frames
	/// waiting.
	/// </summary>
	public void DoMerge(){
		IsMerging = true;
		StopCoroutine (MergeItems ());
		StartCoroutine (MergeItems ());
	}

	void GenerateCombineInstance(){

		for (int i = 0; i < CombInstance.Length; i++) {
			CombInstance[i].material = null;
			CombInstance[i].combineInstances = null;
		}


		// Only grandchildren with no children of their own are indexed; deeper pieces stay
		// unmerged.
		for (int i = 0; i < transform.childCount; i++) {
			Transform Building = transform.GetChild (i);

			for (int i2 = 0; i2 < Building.childCount; i2++) {
				Transform child = Building.GetChild (i2);
				int count = child.childCount;

			if(count <= 0)
				AddToCombineInstance (child, ref CombInstance);
			}			
		}

		isCombineInstanceGenerated = true;

	}

	public IEnumerator MergeItems()
	{
		if (IsMerged) {
			IsMerging  = false;
			InitiateMerge = false;
			StopCoroutine(MergeItems());
			yield return null;
		}

		// Collection starts only after four end-of-frame waits.
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();

		// The current id names the batch this pass will remove; the bumped id names the batch it
		// creates.
		int mergeIdToremove = MergeId;
		MergeId ++;

		List<CombineInstance> ciArray = new List<CombineInstance>();

		for (int i2 = 0; i2 < CombInstance.Length; i2++) {
			
			CitySegmentCombineInstanceStruct CombInstanceData = CombInstance[i2];
			
			if(CombInstanceData.material != null)
			{
				ciArray.Clear();
				for (int i = 0; i < CombInstanceData.combineInstances.Count; i++) {
                    KeyValuePair<GameObject, CombineInstance> blockPair = CombInstanceData.combineInstances [i];
                    // Pieces of inactive buildings are left out, and the matrix is read again
                    // because the segment may have been repositioned since indexing.
                    if (blockPair.Key.activeInHierarchy) {
                        CombineInstance ci = blockPair.Value;
                        ci.transform = blockPair.Key.transform.localToWorldMatrix;
                        ciArray.Add(ci);
                    }
				}
                if (ciArray.Count == 0)
                    continue;

				int vertCount = 0;
				List<List<CombineInstance>> ciArray2 = new List<List<CombineInstance>>();
				
				// Splits combined meshes at about 30000 vertices each. The mesh that crosses the
				// limit starts a new group and the count, e.g. 20000, 15000, 5000 gives [20000] and
				// [15000, 5000].
				for(int i = 0; i < ciArray.Count ; i ++)
				{
					vertCount += ciArray[i].mesh.vertexCount;
					
					// The 30000 limit keeps each group below the 65535 vertices that a new Mesh's
					// default 16-bit index format can hold.
					if(vertCount > 30000){
						ciArray2.Add(new List<CombineInstance>(){ciArray[i]});
						vertCount = ciArray[i].mesh.vertexCount;
					}else{
						if(!ciArray2.Any())
							ciArray2.Add(new List<CombineInstance>());
						
						ciArray2.LastOrDefault().Add(ciArray[i]);
					}
				}
			
				
				for(int i = 0; i < ciArray2.Count ; i ++)
				{
					// A new GameObject starts at the world origin and SetParent keeps its world
					// pose, so the world-space matrices in the instances land in place.
					GameObject go = new GameObject();
			
					go.transform.SetParent(transform);
					go.gameObject.name = string.Format(mergeFormat, MergeId);
					MeshRenderer mr = go.AddComponent<MeshRenderer>();
					MeshFilter mf = go.AddComponent<MeshFilter>();
					mr.sharedMaterial = CombInstanceData.material;
					
					mf.sharedMesh = new Mesh(); 
					// Submeshes are merged into one because the whole group shares a single
					// material.
					mf.sharedMesh.CombineMeshes (ciArray2[i].ToArray(), true, true);
					// After the first pass, each group waits a frame to spread the work.
					if(!isFirstRun)
						yield return new WaitForEndOfFrame();
				}
			}
		}
				
		ciArray.Clear();
		
		yield return new WaitForEndOfFrame();
		// The previous batch is removed only after the new one exists.
		DestroyPrevious(mergeIdToremove);
		
		
		for (int i = 0; i < transform.childCount; i++) {
			Transform Building = transform.GetChild (i);
			
			// Merged objects from this pass are skipped.
			if(string.Equals(Building.name, string.Format(mergeFormat, MergeId)))
				continue;
			
			bool hasChilds = false;
			for (int i2 = 0; i2 < Building.childCount; i2++) 
			{
				if(Building.GetChild(i2).childCount > 0)
				{
					hasChilds = true;
					break;
				}
			}

			for (int i2 = 0; i2 < Building.childCount; i2++) 
			{				
				Transform child = Building.GetChild (i2);
				// Nested pieces keep everything, since they were not merged.
				if(child.childCount > 0)
					continue;
				
				// Leaf pieces lose their rendering and behaviour components because the merged
				// mesh now draws them; their GameObjects stay, so later passes can still check
				// activeInHierarchy.
				Destroy (child.GetComponent<MeshFilter> ());
				Destroy (child.GetComponent<MeshRenderer> ());
				Destroy (child.GetComponent<CScape.BuildingModifier> ());
				Destroy (child.GetComponent<RandomLongDistance> ());
				Destroy (child.GetComponent<Hologram>());
			}

			// Buildings with nested pieces keep their wrapper and rooftop.
			if(hasChilds)
				continue;

			Destroy (Building.GetComponent<BuildingWrapper> ());
			Destroy (Building.GetComponent<RooftopGenerator> ());
		}

		// isFirstRun is cleared here, so only the first pass builds every group without waiting.
		IsMerged = true;
		IsMerging = false;
		InitiateMerge = false;

		isFirstRun = false;

	}

	public void DestroyPrevious(int mergeId = -1)
	{

		// Sized to the child count as an upper bound; itemsCount ends as the index of the last
		// match, or -1 if none match.
		GameObject[] objsToDelete = new GameObject [transform.childCount];
		int itemsCount = -1;

		for (int i = transform.childCount-1; i >= 0  ; i--) {
			GameObject go = transform.GetChild(i).gameObject;
			// An id of -1 selects the current MergeId.
			if(string.Equals(go.name, string.Format(mergeFormat, mergeId == -1 ? MergeId : mergeId)))
			{
				itemsCount ++;
				objsToDelete[itemsCount] = go;
			}
		}

		for (int i = 0; i <= itemsCount; i++) {
			GameObject go = objsToDelete[i];
			MeshFilter mf = go.GetComponent<MeshFilter>();
			if(mf)
				Destroy (mf.sharedMesh);
				
			Destroy (go);
		}
	}

	private void AddToCombineInstance(Transform child, ref CitySegmentCombineInstanceStruct [] combineInstance){
		// Expects child to carry a Renderer and a MeshFilter.
		Material m = child.GetComponent<Renderer> ().sharedMaterial;

		int index = -1;
		for (int i2 = 0; i2 < combineInstance.Length; i2++) {
			// Slots match by material name, so distinct materials with the same name share a slot
			// and draw with the first one.
			if(combineInstance[i2].material != null && string.Equals( combineInstance[i2].material.name, m.name))
			{
				index = i2;
				break;
			}
		}

		if(index < 0)
			for (int i2 = 0; i2 < combineInstance.Length; i2++) {
				// index is set one past the slot being checked, so if no slot is empty it ends at
				// Length, e.g. 30 for 30 full slots.
				index = i2 + 1;
				if(combineInstance[i2].material == null)
			{
				combineInstance[i2].material = m;
				combineInstance[i2].combineInstances = new  List<KeyValuePair<GameObject, CombineInstance>>();
				index = i2;
				break;
			}
		}

		// A material beyond the last slot gets a new slot at the end.
		if (index == combineInstance.Length)
		{
			// combineInstance is passed by ref, so the resize replaces CombInstance itself.
			System.Array.Resize(ref combineInstance, index + 1);
			combineInstance[index].material = m;
			combineInstance[index].combineInstances = new  List<KeyValuePair<GameObject, CombineInstance>>();
		}

		MeshFilter mf = child.GetComponent<MeshFilter>();
		CombineInstance ci = new CombineInstance();
		ci.mesh = mf.sharedMesh;
		ci.transform = child.localToWorldMatrix;
		combineInstance[index].combineInstances.Add (new KeyValuePair<GameObject, CombineInstance>(child.gameObject, ci));

	}

	/// <summary>
	/// Pairs each piece with its mesh instance so MergeItems can skip inactive pieces and refresh
	/// matrices.
	/// </summary>
	private struct CitySegmentCombineInstanceStruct{
		public Material material ;
        public List<KeyValuePair<GameObject, CombineInstance>> combineInstances;
	}
}
