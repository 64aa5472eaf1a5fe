/*
 * Shows or hides its game object on wake according to the fog setting.
 */
using UnityEngine;

public class VerticalFog : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(GameLoader.CurrentGameConfig.fogEnabled);
    }
}
