/*
 * Hides its game object at start when the game config disables particle systems.
 */
using UnityEngine;

public class ParticuleSystemActivator : MonoBehaviour
{
    private void Start()
    {
        if (GameLoader.CurrentGameConfig.allParticuleSystemDisabled)
        {
            gameObject.SetActive(false);
        }
    }
}
