using UnityEngine;

/// <summary>
/// A hologram sign on a building or a platform, given a random size once.
/// </summary>
public class Hologram : MonoBehaviour
{
    public float scaleMinFactor = 0.8f;
    public float scaleMaxFactor = 1.2f;

    private bool scalingDone;

    public void updateScale()
    {
        if (!scalingDone)
        {
            transform.localScale = transform.localScale * Random.Range(scaleMinFactor, scaleMaxFactor);
            scalingDone = true;
        }
    }
}
