using UnityEngine;

/// <summary>
/// Rides on the runner and draws in the orbs that come within its reach. MagnetForceFactor scales the
/// reach: 1 for the magnet bonus, 0.25 or 0.5 for the permanent perk of a skin.
/// </summary>
public class FragmentMagnet : MonoBehaviour
{
    public static float MagnetForceFactor = 1f;

    public float Reach = 12f;

    void Awake()
    {
        applyMagnetFactor();
    }

    public void applyMagnetFactor()
    {
        GetComponent<SphereCollider>().radius = Reach * MagnetForceFactor;
    }

    void OnTriggerEnter(Collider other)
    {
        Fragment fragment = other.GetComponent<Fragment>();
        if (fragment)
        {
            fragment.playAttractToPlayerAnim();
        }
    }
}
