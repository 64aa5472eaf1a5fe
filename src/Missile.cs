/*
 * Steers a missile at the player each frame. Start caches the Rigidbody, the spawn-time rotation
 * and the player's transform, if the MainLoop singleton has a player. LateUpdate does nothing
 * without both the target and the Rigidbody.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class Missile : MonoBehaviour
{
    public float speed = 150f;
    public float torque = 25f;
    private Rigidbody rb;
    private Transform target;
    private Quaternion originRotation;
    private void Start()
    {
        rb = transform.GetComponent<Rigidbody>();
        originRotation = transform.rotation;
        target = null;
        MainLoop gameManager = GenericSingleton<MainLoop>.Instance;
        if (gameManager) 
        {
            if (gameManager.player)
                target = gameManager.player.transform;
        }
    }
    private void LateUpdate()
    {
        if (target == null || rb == null)
            return;
        transform.LookAt(target);
        transform.Translate(Vector3.forward * speed * Time.deltaTime);
        // Adds the spawn-time rotation on top of the look-at facing, so a model's own orientation
        // is kept; the Translate above already moved along the pure look-at direction.
        transform.rotation *= originRotation;
    }
}
