/*
 * A spawner trigger volume that pushes the player upward and slightly right while the player is
 * inside, with a cap on pushes per visit. It also asks the camera manager once per enable to
 * change its view.
 */
using UnityEngine;




public class Warp : Spawner
{
    public bool changedCameraDone;
    private int nbImpulse;

    public float hoverForce = 55f;
    public int numberOfMaxImpulse = 15;

    private static readonly string playerTag = "Player";

    protected override void OnEnable()
    {
        base.OnEnable();
        // 350/262.5 scales the distance by about 1.33 after the base setup.
        this.spawnerDistance *= 350f/262.5f; 
        this.changedCameraDone = false;
        this.nbImpulse = 0;
    }

    public Vector3 calculateSize()
    {
        Collider tc = GetComponent<Collider>();
        return tc.bounds.size;
    }

    private void applyForceUp(Collider other)
    {
        if (other.gameObject.CompareTag(playerTag))
        {
            Rigidbody otherRigidbody = other.GetComponent<Rigidbody>();
            if (otherRigidbody && this.nbImpulse < this.numberOfMaxImpulse)
            {
                // A speed multiplier m gives 1 + max(1, m-1)/8, capped at 1.3. For example, m 1
                // gives 1.125 (a force of about 61.9), m 3 gives 1.25, and m of 3.4 or more hits
                // the cap.
                float multiplier =  Mathf.Min(1.3f,1f+(Mathf.Max(1f,GenericSingleton<MainLoop>.Instance.player.m_MoveSpeedMultiplier-1f)/8f));
                float force = this.hoverForce * multiplier;
                // Acceleration mode ignores the player's mass. Each enter or stay call counts one
                // push, up to numberOfMaxImpulse until the player exits.
                otherRigidbody.AddForce(Vector3.up * force+ Vector3.right * force/8f, ForceMode.Acceleration);
                this.nbImpulse += 1;
            }
        }
        if (!this.changedCameraDone && other.CompareTag(playerTag))
        {
            this.changedCameraDone = true;
            GenericSingleton<MainLoop>.Instance.cameraManager.showMoreLevelNow(false);
        }
    }
   
    void OnTriggerEnter(Collider other)
    {
        this.applyForceUp(other);
    }
    void OnTriggerStay(Collider other)
    {
        this.applyForceUp(other);
    }
    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag(playerTag))
        {
            this.nbImpulse = 0;
        }
    }

    [ContextMenu("Spawn")]
    public override void spawn()
    {
        this.reactivateAllChildren();
    }
}
