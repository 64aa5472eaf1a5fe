/*
 * Makes the object a speed-boost trigger. Two seconds after it is enabled, it makes sure a trigger
 * BoxCollider exists. When an object tagged Player enters, it plays a sound, notifies the main
 * loop and spawns a particle effect in front of the player.
 */
using UnityEngine;


public class SpeedArrow : MonoBehaviour
{

    private string PlayerTag = "Player";

    virtual protected void OnEnable ()
    {
        Invoke( "addBoxCollider", 2f);
    }

    void addBoxCollider()
	{
        // An arrow enabled again, as from a pool, keeps the one collider it was given.
        BoxCollider collider = gameObject.GetComponent<BoxCollider>();
        if (!collider) collider = gameObject.AddComponent<BoxCollider>();
        if (collider)
        {
            collider.isTrigger = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag(PlayerTag))
        {
            GenericSingleton<MainLoop>.Instance.AudioController.TriggerAudio("SpeedArrow");
            GenericSingleton<MainLoop>.Instance.playerJustRunOnSpeedArrows();

            // Spawn particles on player
            Transform target = other.transform;
            Vector3 pos = target.position;
            // The effect sits 1 unit above the player and 2 units ahead along the way the player
            // faces.
            pos.y += 1.0f;

            Vector3 vecOffset = new Vector3(0, 0, 2);
            pos = pos + target.rotation * vecOffset;

            GameObject effect = Object.Instantiate( GenericSingleton<Config>.Instance.Prefabs.prefab_SpeedArrowVFX, pos, target.rotation, other.transform );
            effect.transform.parent = transform;
        }
    }
}
