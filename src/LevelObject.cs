/*
 * Destroys its object in LateUpdate once local x drops below Config.killX, unless neverDestroyed
 * is set.
 */
using UnityEngine;

public class LevelObject : MonoBehaviour 
{
	public int LineIndex = -1;
    public bool neverDestroyed;
    public bool isFloor;

	void LateUpdate ()
	{
		if(transform.localPosition.x < Config.killX && ! neverDestroyed) {
			Destroy(gameObject);
    	}
	}
}
