/*
 * Scales a rooftop prop by a constant factor, optionally multiplied by a random factor between the
 * minimum and maximum. Because scalingDone is set, calls after the first, such as repeated calls
 * from the generator, change nothing.
 */
using UnityEngine;

public class RooftopItem : MonoBehaviour {

	bool scalingDone;

	[Header ("Scale")]
	public float constantScaleFactor = 2.0f;
	[Header ("Random Scale")]
	public bool randomScale = true;
	public float scaleMinFactor = 0.7f;
	public float scaleMaxFactor = 1.5f;

	[Header ("On Building")]
	public bool bothSides = true;

	void Start () {
	
	}


	[ContextMenu("Update Scale")]
	public void updateScale (){

		if (!scalingDone) {
			float fact = constantScaleFactor;
			if (randomScale){

				// If the minimum exceeds the maximum, the minimum is lowered to match. For
				// example, min 2 and max 1.5 fix the random factor at 1.5.
				if (scaleMinFactor > scaleMaxFactor){
					scaleMinFactor = scaleMaxFactor;
				}
				if (scaleMaxFactor < scaleMinFactor){
					scaleMaxFactor = scaleMinFactor;
				}

				fact *= UnityEngine.Random.Range (scaleMinFactor, scaleMaxFactor);
			}
			transform.localScale = transform.localScale * fact;
			scalingDone = true;
		}
	}
}
