/*
 * Gives a MeshRenderer a random material from the inspector list. With one slot it replaces the
 * material; with several it replaces only the slot at materialIndex. cancelRandomness sets
 * randomizeEnabled from forceRandomnessOnDebri.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour {
	public Material [] materials;
	public int materialIndex;
	public bool forceRandomnessOnDebri;

	protected MeshRenderer rend;
	protected bool randomizeEnabled = true;

	[ContextMenu("Randomize")]
	protected virtual void randomizeMaterial () {
		
		rend = GetComponent<MeshRenderer> ();
		if (rend) {
			if (rend.materials.Length<=1){
				rend.material = materials [Random.Range (0, materials.Length)];
			} else {
				// Renderer.materials returns a copy of the array, so the slots are copied, one is
				// changed, and the whole array is assigned back; materialIndex must be below the
				// slot count.
				Material [] tmpMat = new Material [rend.materials.Length];
				for	(int i=0; i<tmpMat.Length; i++){
					tmpMat [i] = rend.materials [i];
				}
				tmpMat [materialIndex] = materials [Random.Range (0, materials.Length)];
				rend.materials = tmpMat;
			}
		}
	}

	public void cancelRandomness () {
		if (!forceRandomnessOnDebri) {
			randomizeEnabled = false;
		} else {
			randomizeEnabled = true;
		}
	}
}
