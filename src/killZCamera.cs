/*
 * Each physics step moves the shared kill line to this object's x plus Config.DefaultKillX.
 */
using UnityEngine;

public class killZCamera : MonoBehaviour {

	Transform m_transform;
	// Use this for initialization
	void Start () {
		m_transform = this.transform;

	
	}
	
	void FixedUpdate () {
		Config.killX = m_transform.position.x + Config.DefaultKillX;
	}
}
