/*
 * Moves a car along its own forward at speed units per second, wraps its local z between 0 and
 * lineDepth, and gives it a random emissive colour on start.
 */
using UnityEngine;

public class Car : MonoBehaviour
{
    [Range(1f, 50f)]
    public float speed = 8f;
    public bool direction;
    public float lineDepth = 100.0f;
    private Transform m_transform;

    private void Start()
    {
        m_transform = transform;
        BoxCollider myBoxCollider = GetComponent<BoxCollider>();
        if (myBoxCollider)
        {
            // The collider becomes a trigger, so it reports overlaps without physical pushback.
            myBoxCollider.isTrigger = true;
        }
        Car.setRandomColor(gameObject);
    }

    public void setDirection(bool d)
    {
        this.direction = d;
        if (this.direction == true)
        {
            // Turned around so Translate along its own forward lowers local z, matching the wrap
            // check in LateUpdate; each call with true adds another 180 degrees.
            this.transform.Rotate(0f, 180f, 0f);
        }
    }

    public static void setRandomColor(GameObject car)
    {
        Color color;
        float rand = UnityEngine.Random.Range(0.0f, 1.0f);
        // Three roughly equal bands, e.g. rand 0.5 gives magenta.
        if (rand >= 0.66f)
            color = Color.cyan;
        else if (rand >= 0.33f)
            color = Color.magenta;
        else
            color = new Color(0.5159998f, 0f, 1.5f);
        float intesityMax = 1.8f;
        // Each channel gets its own factor in [1, 1.8], e.g. cyan (0, 1, 1) may become (0, 1.4,
        // 1.7); values above 1 brighten the emission.
        color = new Color(color.r * UnityEngine.Random.Range(1f, intesityMax)
            , color.g * UnityEngine.Random.Range(1f, intesityMax)
            , color.b * UnityEngine.Random.Range(1f, intesityMax));

        MeshRenderer[] mats = car.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mat in mats)
        {
            if (mat)
            {
                // Renderer.material gives each renderer its own material instance, so one car's
                // colour doesn't reach others sharing the asset.
                mat.material.SetColor("_EmissionColor", color);
            }
        }
    }

    private void LateUpdate()
    {
        if (this.speed > 0f)
        {
            // Speed is in units per second.
            this.m_transform.Translate(Vector3.forward * (this.speed * Time.deltaTime));
        }
        // Forward cars at z 100 or more jump back to 0; reversed cars at 0 or less jump to
        // lineDepth.
        if (!this.direction && this.m_transform.localPosition.z >= this.lineDepth)
        {
            this.m_transform.localPosition = new Vector3(this.m_transform.localPosition.x, this.m_transform.localPosition.y, 0.0f);
        }
        else if (this.direction && this.m_transform.localPosition.z <= 0.0f)
        {
            this.m_transform.localPosition = new Vector3(this.m_transform.localPosition.x, this.m_transform.localPosition.y, this.lineDepth);
        }
    }
}
