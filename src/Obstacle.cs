/*
 * Decides what happens when something touches an obstacle. Trigger and collision contacts both go
 * to collide, and only objects tagged Player have an effect. In god mode the player's collider
 * stops colliding with this one. Otherwise a deadly, non-debris obstacle ends the game while the
 * player is running, and any other player contact pushes the obstacle away.
 */
using UnityEngine;

public class Obstacle : Debriable
{
    [Header("Positions")]
    public float heigthFromFloor = 0f;
    public float rotationY = 0f;
    [Header("Parameters")]
    public bool isDeadly = true;
    private void OnTriggerEnter(Collider other)
    {
        collide(other.gameObject);
    }

    private void OnCollisionEnter(Collision col)
    {
        collide(col.gameObject);
    }

    private void collide(GameObject go)
    {
        bool hitPlayer = go.CompareTag("Player");
        if (GameLoader.CurrentGameConfig.GodMode)
        {
            if (hitPlayer)
            {
                Physics.IgnoreCollision(go.GetComponent<Collider>(), GetComponent<Collider>());
                return;
            }
        }
        if (hitPlayer)
        {
            if (!isDebris && isDeadly && GenericSingleton<MainLoop>.Instance.IsPlayerRunning)
            {
                // Spawned names look like "Wall:417", so the text before the colon, "Wall", is
                // reported.
                GenericSingleton<MainLoop>.Instance.GameOver(gameObject.name.Split(':')[0]);
            }
            else
            {
                Rigidbody rb = GetComponent<Rigidbody>();
                if (rb)
                {
                    // The mass halves on every such hit, for example 4 → 2 → 1, so later hits
                    // fling the piece harder.
                    rb.mass *= 0.5f;
                    rb.AddExplosionForce(GameLoader.CurrentGameConfig.playerDebrisCollisionForce, transform.position, 30f);
                }
            }
        }
    }
}
