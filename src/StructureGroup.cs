/*
 * Fills a totalDistance by depth area of local space with randomly scattered copies of structure
 * prefabs, added as children, from the component's context menu. Clear deletes every child so the
 * area can be generated again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class StructureGroup : MonoBehaviour {

	public enum PickType {AlwaysTheSame, AlwaysRandom };

	[Header("Prefabs")]
	public GameObject[] Structures;

	[Header("Type")]
	public PickType type = PickType.AlwaysRandom;

	[Header("Parameters")]
	public float spacing = 1;
	public float density = 1;

	[Header("Size")]
	public float totalDistance = 100;
	public float depth = 60;


	//DEBUG
	[ContextMenu("Generate")]
	public void generateStructure() {
		//remove null items in list
		var srcList = Structures.ToList().Where(x => x != null).ToList();
		GameObject currentGo = null;
		// The attempt count scales with area and density: the defaults give 100*60*1/50 = 120.
		// Each attempt also passes only if a roll is at most density, so density 0.5 gives 60
		// attempts and about 30 items.
		float count = totalDistance * depth * density / 50;
		for (int i = 0; i < count; i++) {
			// With AlwaysTheSame, one prefab is picked on the first attempt and reused for all the
			// rest.
			if (currentGo == null || type == PickType.AlwaysRandom) {
				currentGo = srcList.PickRandom();
			}
			float applyProba = UnityEngine.Random.Range(0f, 1f);
			if (applyProba <= density) {
				var GO = Instantiate(currentGo);

				//center according to wide
				var size = 0f;
				var widthSize = 0f;
				var r = GO.GetComponent<RooftopItem>();
				if (r) {
					r.updateScale();
					var rn = r.GetComponent<Renderer>();
					var bounds = rn.bounds;
					size = bounds.size.z/2;
					widthSize = bounds.size.x/2;
				} else {
					var bounds = GO.GetComponent<Renderer>().bounds;
					size = bounds.size.z/2;
					widthSize = bounds.size.x/2;
				}
				GO.transform.parent = gameObject.transform;
				// Half the renderer bounds is kept as a margin on each side so items stay inside
				// the area; a RooftopItem is rescaled first so its bounds are current.
				var randomDepthOffset = UnityEngine.Random.Range(size, (depth-size));
				var randomSpaceOffset = UnityEngine.Random.Range(widthSize, totalDistance - widthSize);
				GO.transform.localPosition = new Vector3(randomSpaceOffset, 0, randomDepthOffset);
			}
		}
	}

	[ContextMenu("Clear")]
	public void clean() {
		// Children are collected first because destroying them while looping over the transform
		// would change the set being walked.
		var children = new List<GameObject>();
		foreach (Transform child in transform) children.Add(child.gameObject);
		children.ForEach(child => DestroyImmediate(child));
	}







}
