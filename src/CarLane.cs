/*
 * Fills this object with moving cars. It builds a random number of levels stacked
 * distanceBtwLevels apart, each with two lines in opposite directions on either side of the
 * centre. Each line spawns random car prefabs along local z up to lineDepth, spaced by their
 * length plus a random gap, all at one shared speed. cleanLane destroys every child.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarLane : MonoBehaviour {
	
	[Header("Prefabs")]
	public GameObject[] prefab_Cars;
	
	public float distanceBtwCarsMin = 3.2f;
	public float distanceBtwCarsMax = 20.6f;
	/// <summary>
	/// Each line sits at x = ±(0.5 + distanceBtwDirections / 2). The default 1.5 gives ±1.25.
	/// </summary>
	public float distanceBtwDirections = 1.5f;
	public int lineDepth = 15;
	
	public int maxNblevels = 12;
	public float distanceBtwLevels = 15f;
	
	public float carSpeedMin = 8f;
	public float carSpeedMax = 16f;
	// Use this for initialization
	void Start () {
		buildLane();
	}
	
	public void buildLane()
	{
		float posi = 0;
		
		// At least one level is built, and at most maxNblevels - 1.
		int nbLevels = Random.Range(1, maxNblevels);
		for(int j=0; j < nbLevels; j++)
		{
			posi = -0.5f - distanceBtwDirections/2f;
			buildCarLine(posi, distanceBtwLevels * j, true);
			
			posi = 0.5f + distanceBtwDirections/2f;
			buildCarLine(posi, distanceBtwLevels * j, false);	
		}
		
	}
	
	private void buildCarLine(float posi, float heigth, bool direction)
	{
		// One speed per line, shared by all its cars so their spacing is kept.
		float speed = Random.Range(carSpeedMin, carSpeedMax);
		bool first = false;
		// This line's cars follow those of the lines built before it.
		int firstCarIndex = transform.childCount;

        float pos = 0;
        while (pos < lineDepth)
        {
            GameObject car = GameObject.Instantiate(prefab_Cars[Random.Range(0, prefab_Cars.Length)], Vector3.zero, Quaternion.identity);
            Car carScript = car.GetComponent<Car>();

            // The car's length is taken from its renderer bounds along world z.
            float size = carScript.GetComponent<Renderer>().bounds.size.z;

            if (carScript)
            {
                carScript.setDirection(direction);
                carScript.lineDepth = lineDepth;
                carScript.transform.parent = transform;
                carScript.speed = speed;
                carScript.gameObject.layer = Config.cityPanelsLayer;

                // Half the length is added before placing the car and half after, so the car is
                // centred. Example: size 4 from pos 0 puts the car at 2, then pos becomes 4 plus a
                // random gap.
                pos += size / 2;
                car.transform.localPosition = new Vector3(posi, heigth, pos);

                pos += size / 2;
                pos += Random.Range(distanceBtwCarsMin, distanceBtwCarsMax);
            }

            // Once pos passes half of lineDepth (7.5 for 15), the first car of this line is moved
            // to the current pos.
            if (!first && pos > lineDepth / 2f)
            {
                first = true;
                Transform firstCarTransform = transform.GetChild(firstCarIndex);
                firstCarTransform.localPosition = new Vector3(posi, heigth, pos);
            }

        }
        
		
	}
	
	public void cleanLane()
	{
        // Children are collected first, then destroyed.
        List<GameObject> childs = new List<GameObject>();
        foreach (Transform t in transform)
        {
            childs.Add(t.gameObject);
        }
        childs.ForEach(child => Destroy(child));
	}
}
