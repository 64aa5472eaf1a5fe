/*
 * A temporary trigger tagged Platform that hides any building it overlaps through that building's
 * BuildingCollider, then deactivates itself after three to five seconds.
 */
using UnityEngine;
public class CityBlocker : MonoBehaviour
{
    private string BuildingTag = "Building";
    private string PlatformTag = "Platform";

    private void Start()
    {
        // The Platform tag makes buildings that collide with this object hide themselves too.
        this.gameObject.tag = PlatformTag;
        this.Invoke("desactivateAfterCollisionPass", 2f + UnityEngine.Random.Range(1f, 3f));
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other && other.CompareTag(BuildingTag) == true)
        {
            BuildingCollider building_collider = other.GetComponent<BuildingCollider>();
            if (building_collider)
            {
                building_collider.hideCollidingBuilding();
            }
        }
    }

    private void desactivateAfterCollisionPass()
    {
        this.gameObject.Deactivate();
    }
}
