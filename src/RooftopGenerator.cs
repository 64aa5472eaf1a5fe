/*
 * Dresses a building's roof with random props and later merges them into a few meshes.
 * randomizeRooftop reads the building's size from BuildingModifier and derives four roof corners.
 * Under one holder object it then places, each by its own chance roll, a landmark, one or two
 * structure groups, inner lines, an edge line and a number of greebles scaled by roof area, all
 * picked from Config prefab lists. Once a main building is stored and the game config enables
 * merging, LateUpdate starts MergeItems. That coroutine groups the holder's renderable children by
 * material name, combines them into "Merge" objects in batches capped by vertex count, and
 * destroys the originals. OnDestroy frees the combined meshes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CScape;

public class RooftopGenerator : MonoBehaviour {

	/// <summary>
	/// Parent of every generated item. randomizeRooftop reuses it while it exists and adds to it,
	/// so the editor entry destroys it first to get a clean roof.
	/// </summary>
	protected GameObject rooftopHolder;
    private MeshRenderer rh;

    private Material greebleMat;

    /// <summary>
    /// Name given to combined objects; MergeItems uses it to tell them apart from the originals it
    /// destroys.
    /// </summary>
    static string mergeString = "Merge";

    /// <summary>
    /// Filters whose meshes MergeItems created; OnDestroy destroys those meshes.
    /// </summary>
    private List<MeshFilter> meshFilterFromMerge;

    /// <summary>
    /// isMerged and isMerging stop LateUpdate from starting the merge again after it finishes, or
    /// while it is still running.
    /// </summary>
    private bool isMerged;
    private bool isMerging;

    /// <summary>
    /// Set at the end of randomizeRooftop; while it is null, LateUpdate never merges.
    /// </summary>
    private GameObject mainBuilding;

	[Header ("Greebles")]
	public bool withGreebles = true;
	/// <summary>
	/// Greebles per 10000 square units of roof area; see greebleItemDivided.
	/// </summary>
	public int greeblesDensity = 120;

	[Header ("Structures")]
	public bool withStructures = true;
	/// <summary>
	/// Each density below is a chance from 0 to 1, compared against Random.Range(0f, 1f), so 1
	/// always passes.
	/// </summary>
	public float structuresDensity = 0.5f;

	[Header ("In Lines")]
	public bool withLines = true;
	public float linesDensity = 0.5f;

	[Header ("Edge Line")]
	public bool withEdgeLine = true;
	public float edgeLineDensity = 0.5f;

	[Header ("Landmarks")]
	public bool withLandmarks = true;
	public float landmarksDensity = 0.8f;

    [Header("Roads")]
    public float middleRoadDepth = 10;
    
	[ContextMenu("Randomize")]
	public void randomizeRooftopFromEditor (){
		
		// DestroyImmediate works in edit mode, where Destroy cannot be used. The null holder makes
		// randomizeRooftop build a new one.
		if (rooftopHolder != null){
			DestroyImmediate(rooftopHolder);
		}

		var buildingWrapper = GetComponent<BuildingWrapper> ();
		var mainBuilding = buildingWrapper.getMainBuilding ();
		randomizeRooftop(mainBuilding);
	}

    /// <summary>
    /// Meshes made with new Mesh() are not freed together with their GameObjects, so each combined
    /// mesh is destroyed here.
    /// </summary>
    void OnDestroy()
    {
        if (meshFilterFromMerge != null)
        {
            foreach (var mesh in meshFilterFromMerge)
            {
                if (mesh)
                {
                    Destroy(mesh.sharedMesh);
                }
            }
            meshFilterFromMerge.Clear();
            meshFilterFromMerge = null;
        }
    }
    
	/// <summary>
	/// Requires a BuildingModifier on mainBuilding and non-empty prefab lists in Config. Items are
	/// created in a fixed order, and later stages read flags set by earlier ones.
	/// </summary>
	public void randomizeRooftop (GameObject mainBuilding) {

        var buildingModifier = mainBuilding.GetComponent<BuildingModifier>();

		// Missing or empty offset arrays get one zero entry, written back into the modifier, so
		// that index 0 below is valid.
		if (buildingModifier.roofOffsetX == null || buildingModifier.roofOffsetX.Length == 0) {
			buildingModifier.roofOffsetX = new Vector2[1];
			buildingModifier.roofOffsetX[0] = Vector2.zero;
		}
		if (buildingModifier.roofOffsetY == null || buildingModifier.roofOffsetY.Length == 0) {
			buildingModifier.roofOffsetY = new float[1];
			buildingModifier.roofOffsetY[0] = 0;
		}
		if (buildingModifier.roofOffsetZ == null || buildingModifier.roofOffsetZ.Length == 0) {
			buildingModifier.roofOffsetZ = new Vector2[1];
			buildingModifier.roofOffsetZ[0] = Vector2.zero;
		}

		var offsetIndex = 0;

		// Sizes count 3-unit modules: width*3 along x, depth*3 along z, floors*3 upward, and all
		// four corners share the roof height. For example, position 0, width 10, depth 8, 20
		// floors and zero offsets give leftStreetCorner (30,60,24), rightStreetCorner (30,60,0),
		// leftCorner (0,60,0) and rightCorner (0,60,24).
		Vector3 leftStreetCorner 
				= new Vector3 (
					gameObject.transform.position.x + buildingModifier.buildingWidth * 3 + buildingModifier.roofOffsetX[offsetIndex].x,
					gameObject.transform.position.y + buildingModifier.floorNumber * 3 + buildingModifier.roofOffsetY [offsetIndex],
					gameObject.transform.position.z + buildingModifier.buildingDepth * 3 + buildingModifier.roofOffsetX[offsetIndex].y
		);
		Vector3 rightStreetCorner 
				= new Vector3 (
					gameObject.transform.position.x + buildingModifier.buildingWidth * 3 + buildingModifier.roofOffsetX[offsetIndex].x,
					gameObject.transform.position.y + buildingModifier.floorNumber * 3 + buildingModifier.roofOffsetY [offsetIndex],
					gameObject.transform.position.z + buildingModifier.roofOffsetZ[offsetIndex].y
		                 );
		Vector3 leftCorner 
				= new Vector3 (
					gameObject.transform.position.x + buildingModifier.roofOffsetZ[offsetIndex].x,
					gameObject.transform.position.y + buildingModifier.floorNumber * 3 + buildingModifier.roofOffsetY [offsetIndex],
					gameObject.transform.position.z + buildingModifier.roofOffsetZ[offsetIndex].y
		             );
		Vector3 rightCorner 
				= new Vector3 (
					gameObject.transform.position.x + buildingModifier.roofOffsetZ[offsetIndex].x,
					gameObject.transform.position.y + buildingModifier.floorNumber * 3 + buildingModifier.roofOffsetY [offsetIndex],
					gameObject.transform.position.z + buildingModifier.buildingDepth * 3 + buildingModifier.roofOffsetX[offsetIndex].y
		                 );

		// Roof area times density over 10000, kept as a float. The greeble loop runs while i is
		// below it, so in the example 24*30*120/10000 = 8.64 yields 9 greebles.
		var greebleItemDivided 
			= (leftStreetCorner.z - rightStreetCorner.z) 
				* (leftStreetCorner.x - leftCorner.x) 
				* greeblesDensity / 10000;

		// The holder starts at this object's position, under this object; at the end it is moved
		// under the main building.
		if (rooftopHolder == null) {
			rooftopHolder = new GameObject();
			rooftopHolder.transform.position = gameObject.transform.position;
			rooftopHolder.transform.parent = gameObject.transform;
		}

		var randomLandMarkDistanceToBorder = 0f;
        var landmarkUsedWidth = 0f;

        var randomLandMark = withLandmarks && Random.Range (0f, 1f) <= landmarksDensity;
		if (randomLandMark) {
			
			var landmarkPrefab = GenericSingleton<Config>.Instance.Prefabs.LandmarkList.PickRandom();
			var landmarkObject = Instantiate (landmarkPrefab);
			
			var rooftopItem = landmarkObject.GetComponent<RooftopItem>();
			// Scaling happens before the bounds are read, so the placement below uses the scaled
			// size.
			if (rooftopItem) {
				rooftopItem.updateScale();
			}
			
			// Looks on the object first, then in its children; the landmark must have some
			// Renderer.
			Renderer renderer;
			if (rooftopItem) {
				 renderer = rooftopItem.GetComponent<Renderer>();
				if (!renderer) {
					renderer = rooftopItem.GetComponentInChildren<Renderer>();
				}
			} else {
				renderer = landmarkObject.GetComponent<Renderer>();
				if (!renderer){
					renderer = landmarkObject.GetComponentInChildren<Renderer>();
				}	
			}

			var bounds = renderer.bounds;

            landmarkUsedWidth = bounds.size.x;
			var halfRegionWidth = landmarkUsedWidth / 2;

			var radBounds = bounds.size;
			var halfCloserToCameraDepth = radBounds.z / 2;

			// The centre x is chosen so the landmark's full world-bounds width lies between
			// rightCorner.x and leftStreetCorner.x.
			var offsetFromLeftBound = Random.Range (rightCorner.x + halfRegionWidth, leftStreetCorner.x - halfRegionWidth);
			// The z is past the roof's middle: leftCorner.z plus half the landmark depth plus half
			// of (roof depth + middleRoadDepth). For example, a roof 24 deep, a road of 10 and a
			// landmark 4 deep give 0+2+17 = 19.
			var distToClosestBorder = leftCorner.z + halfCloserToCameraDepth + (rightCorner.z - leftCorner.z + middleRoadDepth)/2;
			
			// The span from the far x edge back to the landmark's low-x side. With roof x 0..30,
			// width 6 and centre 10 this is 23, so the free strips are 0..7 below the landmark and
			// 13..30 above it.
			randomLandMarkDistanceToBorder 
				= leftStreetCorner.x - offsetFromLeftBound
						+ halfRegionWidth;

			// Positions are world-space corner values minus the holder's position; the final
			// re-parenting moves all children together with the holder.
			landmarkObject.transform.parent = rooftopHolder.transform;
			landmarkObject.transform.position 
				= new Vector3 (
					offsetFromLeftBound,
                   	rightCorner.y,
					distToClosestBorder) - rooftopHolder.transform.position;

		}


		var randomStructure = false;
		var randomStructureSide = false;
		if (withStructures && Random.Range (0f, 1f) <= structuresDensity) {

			// At most two structures; a second roll adds one only when a landmark exists.
			var nbStructures = 1;
			if (randomLandMark && Random.Range (0f, 1f) <= structuresDensity) {
				nbStructures ++;
			}

			// With two structures this is true; with one it is a coin flip deciding whether it
			// goes on the low-x side.
			randomStructure = nbStructures > 1 || Random.Range (0f, 1f) < 0.5f;

			for (int index = 0; index < nbStructures; index++) {

				float totalDist;
				float firstPosX;
				// Reads as !randomLandMark || (index == 0 && randomStructure). Without a landmark
				// the whole span is used, since the distance is still 0. Otherwise the first
				// structure takes the low-x strip when flagged, and any other structure takes the
				// strip beyond the landmark.
				if (!randomLandMark || index == 0 && randomStructure !=  false) {
					totalDist = leftStreetCorner.x - rightCorner.x - randomLandMarkDistanceToBorder;
					firstPosX = rightCorner.x;

					// Marks the low-x or full span as taken; the inner-line logic below reads this
					// flag.
					randomStructure = true;
				} else {

					totalDist = randomLandMarkDistanceToBorder - landmarkUsedWidth;
					firstPosX = rightCorner.x + (leftStreetCorner.x - rightCorner.x) - randomLandMarkDistanceToBorder + landmarkUsedWidth;
					// Marks the strip beyond the landmark as taken by a structure.
					randomStructureSide = true;

				}

				var list = GenericSingleton<Config>.Instance.Prefabs.StructureList;

				var structurePrefab = list.PickRandom();
				// Half the roof depth left after the middle road. For example, (24-10)/2 = 7 puts
				// the structure's z at 24-7 = 17.
				var z = rightCorner.z - leftCorner.z;
				var depth = z - middleRoadDepth;
				depth /= 2;
				
				
				var firstPosZ = rightCorner.z - depth;
				var structureObject = Instantiate (structurePrefab);
				var structureGroup = structureObject.GetComponent<StructureGroup> ();
				structureGroup.totalDistance = totalDist;
				structureGroup.depth = depth;
				
				// The length and depth must be set before generateStructure, which builds from
				// them.
				structureGroup.generateStructure ();

				structureGroup.transform.parent = rooftopHolder.transform;
				structureGroup.transform.position = new Vector3 (firstPosX,
					rightCorner.y, firstPosZ) - rooftopHolder.transform.position;
			}
		}

        // Inner lines are placed only with neither landmark nor structure, or beside a landmark
        // when structures have not taken both strips.
        var useRandomPositionForMesh = !randomLandMark && !randomStructure 
                                         || randomLandMark && (!randomStructure || !randomStructureSide);

		if (withLines && Random.Range (0f, 1f) <= linesDensity) {
            
            if (useRandomPositionForMesh)
            {
                var nbLines = 1;

				// A landmark with no structures gets two lines, one per strip.
				if (randomLandMark && !randomStructure && !randomStructureSide){
                    nbLines++;
                }

				var useRandomPos = !randomStructure && (nbLines > 1 || randomStructureSide);

                for (int index = 0; index < nbLines; index++)
                {
                    var item = GenericSingleton<Config>.Instance.Prefabs.InLineList.PickRandom();
                    float firstPosX;
                    float totalDist;
					// Same split as for structures. With two lines, index 0 takes the low-x strip
					// and index 1 the far one. A single line beside a landmark takes whichever
					// strip the structure left free.
					if (!randomLandMark || index == 0 && useRandomPos != false)
                    {
                        totalDist = leftStreetCorner.x - rightCorner.x - randomLandMarkDistanceToBorder;
                        firstPosX = rightCorner.x;
                    }
                    else
                    {
                        totalDist = randomLandMarkDistanceToBorder - landmarkUsedWidth;
                        firstPosX = rightCorner.x + (leftStreetCorner.x - rightCorner.x) - randomLandMarkDistanceToBorder
                                     + landmarkUsedWidth;
						randomStructureSide = true;
                    }

                    var z = rightCorner.z - leftCorner.z;
                    // A random offset from the high-z edge between 0 and half the depth minus the
                    // road. For example, z 24 and road 10 give 0 to 2.
                    var depth = Random.Range (0, z / 2 - middleRoadDepth);
                    var firstPosZ = rightCorner.z - depth;

                    var line = Instantiate(item);
                    var rl = line.GetComponent<RooftopLine>();
                    rl.totalDistance = totalDist;
                    // totalDistance must be set before generateLine.
                    rl.generateLine();

                    rl.transform.parent = rooftopHolder.transform;
                    rl.transform.position = new Vector3(firstPosX, rightCorner.y, firstPosZ) - rooftopHolder.transform.position;
                }
            }
		}

		// Runs along the high-z edge at rightCorner, across the full x length of the roof.
		if (withEdgeLine && Random.Range (0f, 1f) <= edgeLineDensity) {

			var list = GenericSingleton<Config>.Instance.Prefabs.EdgeLineList;
			var item = list.PickRandom();
			var z = rightCorner.z;
			var firstPosX = rightCorner.x;

			var line = Instantiate (item);
			var rl = line.GetComponent<RooftopLine>();
			rl.totalDistance = leftStreetCorner.x - rightCorner.x;
			rl.generateLine();

			rl.transform.parent = rooftopHolder.transform;
			rl.transform.position = new Vector3(firstPosX, rightCorner.y, z) - rooftopHolder.transform.position;
		}

		if (withGreebles) {
			for (int i = 0; i < greebleItemDivided; i++) {

				var greeblePrefab = GenericSingleton<Config>.Instance.Prefabs.GreebleList.PickRandom();
				var greeble = Instantiate (greeblePrefab);
				// Props without a RooftopItem may go on either side.
				var bothSide = true;
				
				Bounds bounds;
				var rooftopItem = greeble.GetComponent<RooftopItem>();
				if (rooftopItem) {
					bothSide = rooftopItem.bothSides;
					rooftopItem.updateScale();
					bounds = rooftopItem.GetComponent<Renderer>().bounds;
				} else {
					bounds = greeble.GetComponent<Renderer>().bounds;
				}

				float depth = bounds.size.z;
				float total = depth / 2;
				
				float deb = bounds.size.x / 2;
				greeble.transform.parent = rooftopHolder.transform;
				// A random depth offset chosen so the item stays within its half of the roof,
				// clear of the middle road.
				var depthPos = Random.Range (0, (rightCorner.z - leftCorner.z)/2 - middleRoadDepth - depth);

				// The low-z side is used only for bothSides items on a winning coin flip; all
				// others go on the high-z side. With depth 1, depthPos 0.5 and a roof spanning
				// 0..24, this gives 1.5 or 21.5.
				var zPos = Random.Range (0f, 1f) < 0.5f && (bothSide) ? 
						leftCorner.z + depth + depthPos :
							rightCorner.z - 2 * depth - depthPos;

				// A half-width margin keeps the item within the roof's x span.
				greeble.transform.position = new Vector3 (Random.Range (rightCorner.x + deb, leftStreetCorner.x - deb), rightCorner.y, zPos) - rooftopHolder.transform.position;
			}					
		}

		// Moves the holder, children included, under the main building at unit scale. Storing
		// mainBuilding allows LateUpdate to merge.
		rooftopHolder.transform.parent = mainBuilding.transform;
		rooftopHolder.transform.localPosition = gameObject.transform.position; 
		rooftopHolder.transform.localScale = new Vector3 (1, 1, 1);
		this.mainBuilding = mainBuilding; 
	}

    /// <summary>
    /// One merge bucket per material; a null material marks a free slot. VertCountLimit caps the
    /// vertices in each combined mesh.
    /// </summary>
    private struct RooftopCombineInstanceStruct
    {
        public static int VertCountLimit = 30000;
        public Material material;
        public List<CombineInstance> combineInstances;
    }

    /// <summary>
    /// Spreads the work over frames: it collects meshes, builds one combined mesh per frame, then
    /// deactivates the originals and destroys them a frame later. It uses at most 20 material
    /// buckets.
    /// </summary>
    private IEnumerator MergeItems()
    {
        isMerging = true;

        var combInstance = new RooftopCombineInstanceStruct[20];
        if (meshFilterFromMerge == null)
        {
            meshFilterFromMerge = new List<MeshFilter>();
        }
        else
        {
            meshFilterFromMerge.Clear();
        }

        for (var i1 = 0; i1 < combInstance.Length; i1++)
        {
            combInstance[i1].material = null;
            combInstance[i1].combineInstances = null;
        }

        var index = -1;
        var childrenToCombine = new List<Transform>();
        // Each collected transform must carry a Renderer and a MeshFilter for
        // AddToCombineInstance.
        for (var i = 0; i < rooftopHolder.transform.childCount; i++)
        {
            var child = rooftopHolder.transform.GetChild(i);
            var isLodGroup = child.GetComponent<LODGroup>() != null;
            var isStructGroup = child.GetComponent<StructureGroup>() != null;
            var isRooftopLine = child.GetComponent<RooftopLine>() != null;
            // LOD groups contribute only their last child. Structure groups and lines contribute
            // each child's first child, or the child itself if it has none. Other objects with
            // children contribute their first child.
            if (child.childCount > 0 || isStructGroup || isRooftopLine)
            {
                if (isLodGroup && !isStructGroup && !isRooftopLine)
                {
                    childrenToCombine.Add(child.transform.GetChild(child.transform.childCount - 1));
                } else if (isStructGroup || isRooftopLine)
                {
                    for (var j = 0; j < child.childCount; j++)
                    {
                        var sChild = child.GetChild(j);
                        childrenToCombine.Add(sChild.childCount > 0 ? sChild.GetChild(0) : sChild);
                    }
                }
                else
                {
                    childrenToCombine.Add(child.GetChild(0));
                }
            }
            else
            {
                childrenToCombine.Add(child);
            }
        }

        for (var i = 0; i < childrenToCombine.Count; i++)
        {
            AddToCombineInstance(childrenToCombine[i], ref combInstance);
        }

        childrenToCombine.Clear();
        childrenToCombine = null;
        yield return new WaitForEndOfFrame();
        
        for (var meshI = 0; meshI < combInstance.Length; meshI++)
        {
            if (combInstance[meshI].material != null)
            {
                var ciArray2 = new List<List<CombineInstance>>();
                var vertCount = 0;
                // For example, counts of 20000, 15000 and 5000 make two batches: [20000] and
                // [15000, 5000]. A single mesh over the limit still gets a batch of its own.
                for (var j = 0; j < combInstance[meshI].combineInstances.Count; j++)
                {
                    vertCount += combInstance[meshI].combineInstances[j].mesh.vertexCount;
                    // Splits batches so no combined mesh passes roughly 30000 vertices. The
                    // instance that crosses the limit starts a new batch and its count.
                    if (vertCount > RooftopCombineInstanceStruct.VertCountLimit)
                    {
                        ciArray2.Add(new List<CombineInstance>() {combInstance[meshI].combineInstances[j]});
                        vertCount = combInstance[meshI].combineInstances[j].mesh.vertexCount;
                    }
                    else
                    {
                        if (!ciArray2.Any())
                        {
                            ciArray2.Add(new List<CombineInstance>());
                        }
                        ciArray2.LastOrDefault().Add(combInstance[meshI].combineInstances[j]);
                    }
                }

                for (int ciArray2I = 0; ciArray2I < ciArray2.Count; ciArray2I++)
                {
                    var newGo = new GameObject();
                    newGo.name = mergeString;
                    var mr = newGo.AddComponent<MeshRenderer>();
                    var mf = newGo.AddComponent<MeshFilter>();
                    newGo.transform.SetParent(rooftopHolder.transform);
                
                    mf.sharedMesh = new Mesh();
                    mr.sharedMaterial = combInstance[meshI].material;
                
                    // useMatrices bakes each child's localToWorldMatrix into the vertices. The new
                    // object starts at the world origin, and SetParent keeps that world position.
                    mf.sharedMesh.CombineMeshes(ciArray2[ciArray2I].ToArray(), true, true);
                    meshFilterFromMerge.Add(mf);
                    yield return new WaitForEndOfFrame();
                }
            }
        }

        combInstance = null;
        yield return new WaitForEndOfFrame();
        
        Transform goTransform = rooftopHolder.transform;
        // Sized to the child count; index tracks the last filled entry.
        GameObject[] goToDestroy = new GameObject[goTransform.childCount];
        index = -1;
        for (int i = 0; i < goTransform.childCount; i++) {
            GameObject go = goTransform.GetChild (i).gameObject;
            // Every child not named mergeString is deactivated now and destroyed after one more
            // frame.
            if (!goTransform.GetChild (i).name.Equals (mergeString)) {

                go.Deactivate();

                index++;
                goToDestroy [index] = go;
            } else {
                go.Activate ();
            }
        }

        yield return new WaitForEndOfFrame();

        for (int i = 0; i <= index; i++) {
            Destroy (goToDestroy [i]);
        }
        
        isMerged = true;
        isMerging = false;
        
    }

    /// <summary>
    /// Buckets by material name rather than by reference, so separate instances with equal names
    /// share one mesh. A new name takes the first free slot; with more than 20 distinct names,
    /// insertIndex stays -1 and the add at the end throws.
    /// </summary>
    void AddToCombineInstance(Transform child, ref RooftopCombineInstanceStruct[] combineInstance)
    {
        Material childMaterial = child.GetComponent<Renderer>().sharedMaterial;

        int insertIndex = -1;
        int materialIndex = 0;
        for (materialIndex = 0; materialIndex < combineInstance.Length; materialIndex++)
        {
            if (combineInstance[materialIndex].material != null &&
                combineInstance[materialIndex].material.name.Equals(childMaterial.name))
            {
                insertIndex = materialIndex;
                break;
            }
        }

        if (insertIndex < 0)
        {
            for (var groupIndex = 0; groupIndex < combineInstance.Length; groupIndex++)
            {
                if (combineInstance[groupIndex].material == null)
                {
                    combineInstance[groupIndex].material = childMaterial;
                    combineInstance[groupIndex].combineInstances = new List<CombineInstance>();
                    insertIndex = groupIndex;
                    break;
                }
            }
        }

        MeshFilter mf = child.GetComponent<MeshFilter>();
        var ci = new CombineInstance();
        ci.mesh = mf.sharedMesh;
        // Captured now, while the original still exists; it fixes the item's world placement in
        // the merged mesh.
        ci.transform = child.localToWorldMatrix;

        combineInstance[insertIndex].combineInstances.Add(ci);
    }

    /// <summary>
    /// Starts the merge at most once per component, because isMerged is never cleared and
    /// mainBuilding must already be set.
    /// </summary>
    private void LateUpdate()
    {
        if (GameLoader.CurrentGameConfig.MergeMeshRoofTop && 
            !isMerged && !isMerging && mainBuilding != null)
            StartCoroutine(MergeItems());
    }
}
