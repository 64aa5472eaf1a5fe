using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using System.Linq;

public class RooftopLine : MonoBehaviour {

public enum LineType {
		AlwaysTheSame, AlwaysRandom
	}

	[Header("Advanced")]
	public bool forceAllSameScale;

	// items will represent the objects you want to deploy in your buildings
	[Header("Prefabs")]
	public GameObject[] rooftopItems;

	[Header("Type")]
	//type will represent the deploying method (wether unique or random objects)
	public LineType type = LineType.AlwaysRandom;

	[Header("Parameters")]
	//spacing represents the distance separating your objects
	public float spacing = 1f;

	//density is the probality of an object being created in the building
	public float density = 1f;

	[Header("Length")]
	//totalDistance represents the distance of a building from end to end
	public float totalDistance = 300f;

	//the function to actually start the generation 
	[ContextMenu("Generate")]
	public void generateLine() {
		// Starts at 1 so that a skipped slot before any object is measured still advances i by 2.
		float x = 1;
		//we store non null items into "list"
		var list = rooftopItems.ToList().Where(item => item != null).ToList();

		GameObject toSpawn = null;
		//here we check wether the type is random or not to store the object to be created
		for (var i = 0f; i < totalDistance;) {
			// With AlwaysTheSame, only the first pick is used for the whole row.
			if (toSpawn == null || type == LineType.AlwaysRandom) {
				toSpawn = list.PickRandom();
			}
			
			//we get a probabily, if the result is less or equal than the density, we create the object
			if (Random.Range(0f, 1f) <= density) {
				GameObject obj = Instantiate(toSpawn);

				float objectScale = 1;
				RooftopItem rItem = obj.GetComponent<RooftopItem>();
				if (rItem) {
					if(forceAllSameScale) rItem.randomScale = false;
					rItem.updateScale();
					objectScale = rItem.transform.localScale.x;
				}
				//checking the objects in x
				x = obj.GetComponent<MeshRenderer>().bounds.size.x / 2;
				obj.transform.parent = gameObject.transform; 
				
				
				// Keep the object only if its whole width (2 * x) still fits before totalDistance;
				// otherwise discard it and end the row. For example, with i = 298 and width 4, 302
				// > 300 stops it.
				if (i + x * 2 <= totalDistance) {
				
					// Step to the object's centre first, so its left edge sits where the previous
					// gap ended.
					i += x;

					obj.transform.localPosition = new Vector3(i, 0, 0);

					i += x + spacing;
				} else {
					DestroyImmediate(obj);
					break;
				}
			} else {
				//if the coin has not be created, as we are still considering the distance depending on the object used
				i += x * 2;
			}
		}
	}

	//function to clean the mess up and let a clean building behind
	[ContextMenu("Clear")]
	public void clean() {
		// Collect the children first so the transform's children are not changed while they are
		// being iterated.
		var children = new List<GameObject>();
		foreach (Transform child in transform) children.Add(child.gameObject);
		children.ForEach(child => DestroyImmediate(child));
	}
}
