/*
 * Turns runners at a corner: when the player or an enemy enters or stays in this trigger and has
 * reached the trigger's position along its running axis, it is placed on the new axis and turned.
 * The running axis is read from which position axis the object's rigidbody has frozen. The player
 * turn goes through the main loop. Enemies rotate 90 degrees times direction through Enemy. Each
 * object is turned by a given trigger at most once.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class DirectionTrigger : MonoBehaviour
{
    /// <summary>
    /// +1 after a left turn and -1 after a right turn; sent to the main loop and used as the sign
    /// of an enemy's 90-degree rotation.
    /// </summary>
    public float direction = 1;
    /// <summary>
    /// Instance ids of objects already turned here; checked first in turnIfReady so the per-step
    /// OnTriggerStay calls turn each object only once.
    /// </summary>
    private List<int> allPreviousTrigged = new List<int>();
    private Transform m_transform;
    bool asTriggedPlayer;
    static readonly string thirdPersonName = "ThirdPersonController";
    static readonly string enemyName = "Enemy";
    public bool isVertical = false;

    void Start()
    {
        m_transform = transform;
    }

    /// <summary>
    /// Side types other than the two turns leave direction unchanged.
    /// </summary>
    public void setDirectionFromTurn(Platform.SideType turnType, bool vertical)
    {
        if (turnType == Platform.SideType.TurnLeft) direction = 1;
        else if (turnType == Platform.SideType.TurnRight) direction = -1;
        isVertical = vertical;
    }

    void changeDirection()
    {
        GenericSingleton<MainLoop>.Instance.changeRunDirection(direction);
    }

    void OnTriggerEnter(Collider other)
    {
        checkTurnIfReady(other);
    }

    /// <summary>
    /// Stay is handled because an object can enter before it has crossed the trigger's position; it
    /// is checked again each physics step until it has.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        checkTurnIfReady(other);
    }

    void checkTurnIfReady(Collider other)
    {
        if (!asTriggedPlayer && other.name == thirdPersonName)
        {
            turnIfReady(other.gameObject, true);
        }
        else if (other.name.Contains(enemyName))
        {
            turnIfReady(other.gameObject, false);
        }
    }

    void turnIfReady(GameObject obj, bool isPlayerNotEnemy)
    {
        int instanceId = obj.GetInstanceID();
        if (allPreviousTrigged.Contains(instanceId)) return;
        var shouldDo = false;
        Vector3 smoothPlayerRealTargetPosition = Vector3.zero;
        Rigidbody rb = obj.GetComponent<Rigidbody>();
        var t = obj.transform;
        if (rb)
        {
            RigidbodyConstraints rbc = rb.constraints;
            // Z frozen means the object runs along X. It turns once its x reaches the trigger's x
            // and is aligned to that x. Example: trigger at x = 10 and object at x = 10.3 gives a
            // target of x = 10, with y and z kept.
            if ((rbc & RigidbodyConstraints.FreezePositionZ) != 0)
            {
                if (t.position.x >= m_transform.position.x)
                {
                    shouldDo = true;
                    Vector3 pos = m_transform.position;
                    smoothPlayerRealTargetPosition = new Vector3(pos.x, t.position.y, t.position.z);
                }
            }
            else if ((rbc & RigidbodyConstraints.FreezePositionX) != 0)
            {
                // X frozen means running along Z, with the same test and alignment on z. Without a
                // rigidbody, or with neither axis frozen, nothing happens.
                if (t.position.z >= m_transform.position.z)
                {
                    shouldDo = true;
                    smoothPlayerRealTargetPosition = new Vector3(t.position.x, t.position.y, m_transform.position.z);
                }
            }
        }

        if (shouldDo)
        {
            if (isPlayerNotEnemy)
            {
                // Set so later trigger calls skip the player entirely.
                asTriggedPlayer = true;
                changeDirection();
                // The player is snapped onto the new axis at once, while enemies are moved there
                // over time.
                obj.transform.position = smoothPlayerRealTargetPosition;
            }
            else
            {
                var enm = obj.GetComponent<Enemy>();
                if (enm)
                {
                    // The enemy gets its new axis first and is then unfrozen so it can leave the
                    // old one. Enemy freezes it again on the new axis when the move ends.
                    enm.setVerticalDirection(isVertical, direction);
                    enm.unfreezeAllBeforeTurn();
                    enm.smoothRotateAndMoveTo(new Vector3(0, direction * 90f, 0), smoothPlayerRealTargetPosition);
                }
            }
            // Recorded only when a turn happened, so an object not yet past the point is checked
            // again on the next step.
            allPreviousTrigged.Add(instanceId);
        }

    }
}
