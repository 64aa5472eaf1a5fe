/*
 * Destroys this object once its x falls below the shared kill line, checking every 1 to 1.4
 * seconds.
 */
using UnityEngine;

public class killZObject : MonoBehaviour {

	Transform m_transform;
	// Use this for initialization
	void Start () {
		m_transform = this.transform;
		float interval = 1f + Random.Range(0f, 0.4f);
		InvokeRepeating("CheckKill",0f,interval);
	}
	void CheckKill()
	{
		if (m_transform.position.x < Config.killX) 
		{
			Destroy (this.gameObject);
		}
	}		

}
