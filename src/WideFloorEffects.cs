/*
 * At start, spawns the floor fog and plexus prefabs as children unless the game config disables
 * particle systems.
 */
using UnityEngine;

public class WideFloorEffects : MonoBehaviour
{
    public GameObject WideFloorFog;
    public GameObject Plexus;

   private void Start()
    {
        if(!GameLoader.CurrentGameConfig.allParticuleSystemDisabled)
        {
            GameObject.Instantiate(WideFloorFog,transform);
            GameObject.Instantiate(Plexus, transform);
        }
    }
}
