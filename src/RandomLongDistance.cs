/*
 * On enable, assigns the renderer one shared material picked at random from the inherited list.
 */
using UnityEngine;

public class RandomLongDistance : RandomMaterial {
	void OnEnable() {
		randomizeMaterial ();
	}
	
	protected override void randomizeMaterial (){
		rend = GetComponent<MeshRenderer> ();
		if (rend) {
			rend.sharedMaterial = materials.PickRandom ();
		}
	}
}
