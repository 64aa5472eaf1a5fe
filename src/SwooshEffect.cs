/*
 * Replays a swoosh effect under the Orientations child chosen by 1-based index r, resetting its
 * local position and scale first.
 */
using UnityEngine;

public class SwooshEffect : MonoBehaviour
{
    public GameObject Orientations;

    public ParticleSystem SwooshVfx;

    public void DoSwoosh(int r)
    {
        SwooshVfx.Stop();
        SwooshVfx.gameObject.transform.SetParent(Orientations.transform.GetChild(r - 1));
        SwooshVfx.gameObject.transform.localPosition = Vector3.zero;
        SwooshVfx.gameObject.transform.localScale = Vector3.one;
        SwooshVfx.Play();
    }
}
