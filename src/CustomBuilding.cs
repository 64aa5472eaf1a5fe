/*
 * Stacks prefab pieces loaded from Resources under this object into a building: a base,
 * numberOfFloors floor pieces and a roof, each in variant 1 or 2. addonTop puts each piece at the
 * running currentHeight and then raises it by that piece's size, so pieces must be added bottom to
 * top.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomBuilding : MonoBehaviour
{	
	public int numberOfFloors = 3;

	private float currentHeight = 0;

	public float defaultXOrientation = 180;

	void Start()	
	{
		buildBuilding();
	}
	
	public void buildBuilding() {
		currentHeight = 0;
		// The int Random.Range excludes 3, so only variants 1 and 2 are picked.
		addonTop ("Center/building_center_" + Random.Range (1, 3));
		
		for (int i = 0; i < numberOfFloors; i++) {
			addonTop("Center/building_center_floor_" + Random.Range (1, 3));
		}
		
		addonTop ("Center/building_center_roof_" + Random.Range (1, 3));
	}

	public void addonTop(string name){
		var prefabToAdd = Resources.Load("Prefabs/Buildings/" + name);		
		
		GameObject piece1 = Instantiate(prefabToAdd, Vector3.zero, Quaternion.identity) as GameObject;						
		piece1.transform.parent = transform;
		piece1.transform.Rotate(0, defaultXOrientation, 0);
		
		piece1.transform.localPosition = new Vector3(0, currentHeight, 0);
		
		float height = 0;
		if(piece1.GetComponent<Renderer>()){
			// The z extent of the world-space bounds serves as the piece height; a piece with
			// neither Renderer nor Collider adds 0, so the next piece sits at the same height.
			height = piece1.GetComponent<Renderer>().bounds.size.z;
			
		}else if(piece1.GetComponent<Collider>()){
			height = piece1.GetComponent<Collider>().bounds.size.z;
		}
		currentHeight += height;
		
		
	}
	//Clean All
	public void cleanAll()
	{
		List<GameObject> allChildren = new List<GameObject>();
		
		
		foreach (Transform child in transform) {
			allChildren.Add(child.gameObject);
		}
		
		allChildren.ForEach(child => Destroy(child));
	}
}
