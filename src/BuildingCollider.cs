/*
 * Hides a building whenever it collides with another building or a platform by disabling its
 * wrapper and recording it in the parent CitySegment, and reports player contact to MainLoop.
 * setParentBuildingWrapper must be called first; without a wrapper hiding does nothing.
 */
using DG.Tweening;
using UnityEngine;

public class BuildingCollider : MonoBehaviour
{
    private string BuildingTag = "Building";
    private string PlatformTag = "Platform";
    private string PlayerTag = "Player";
    [HideInInspector]
    public float correctY = float.MaxValue;
    public float heightOverlapWhenColliding;
    public bool isPlatformBuilding;
    private GameObject parentBuildingWrapper;

    public void setParentBuildingWrapper(GameObject wrapper)
    {
        this.parentBuildingWrapper = wrapper;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision != null)
        {
            GameObject other = collision.gameObject;
            if (other.CompareTag(BuildingTag) == true || other.CompareTag(PlatformTag) == true)
            {
                hideCollidingBuilding();
            }
            else if (other.CompareTag(PlayerTag) == true)
            {
                GenericSingleton<MainLoop>.Instance.playerJustHitABuilding();
            }
        }
    }

    public void hideCollidingBuilding()
    {
        if (this.parentBuildingWrapper)
        {
            this.parentBuildingWrapper.SetActive(false);
            // The wrapper's parent is expected to carry a CitySegment.
            CitySegment segment = this.parentBuildingWrapper.transform.parent.GetComponent<CitySegment>();
            segment.DisabledBuildingsUnderSegment.Add(parentBuildingWrapper);
            if (segment.InitiateMerge == false)
            {
                // InitiateMerge turns true one second after this hide, so buildings hidden within
                // that second are already in the list by then; each hide made while the flag is
                // still false schedules its own sequence.
                DOTween.Sequence().AppendInterval(1.0f).AppendCallback(delegate
                {
                    segment.InitiateMerge = true;
                });
            }
        }
    }
}
