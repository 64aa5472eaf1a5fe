/*
 * Tells the camera manager to expect a turn when the player enters this trigger, using the
 * direction of the parent DirectionTrigger.
 */
using UnityEngine;

public class CameraTurnTrigger : MonoBehaviour
{
    private static readonly string PlayerTag = "Player";
    [HideInInspector]
    public float direction = 1;

    private void OnEnable()
    {
        Transform parent = this.transform.parent;
        if (parent)
        {
            DirectionTrigger direction_trigger = parent.GetComponent<DirectionTrigger>();
            if (direction_trigger)
            {
                // Read when enabled; without a DirectionTrigger parent it stays 1.
                this.direction = direction_trigger.direction;
            }
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other && other.CompareTag(PlayerTag) == true)
        {
            GenericSingleton<MainLoop>.Instance.cameraManager.playerIsAboutToTurn(this.direction);
        }
    }
}
