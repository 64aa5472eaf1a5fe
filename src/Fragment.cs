using UnityEngine;

/// <summary>
/// An orb, the game's currency. The runner collects it by running through it, or it flies to the runner
/// once attracted (a slash, a mega orb or the magnet). A collected orb counts for the run.
/// </summary>
public class Fragment : MonoBehaviour
{
    public bool hasBeenHit;
    public float attractSpeed = 40f;

    private bool attracted;

    public void spawn()
    {
        hasBeenHit = false;
        attracted = false;
        gameObject.Activate();
    }

    public void playAttractToPlayerAnim()
    {
        if (!hasBeenHit)
        {
            attracted = true;
        }
    }

    void Update()
    {
        if (!attracted || hasBeenHit)
            return;

        // Flies to the runner's chest, at least a fifth of the way each frame so it always catches up.
        Vector3 target = GenericSingleton<MainLoop>.Instance.player.transform.position + Vector3.up;
        Vector3 toTarget = target - transform.position;
        float step = Mathf.Max(attractSpeed * Time.deltaTime, toTarget.magnitude * 0.2f);
        if (toTarget.magnitude <= Mathf.Max(step, 0.5f))
        {
            isHitNow();
        }
        else
        {
            transform.position += toTarget.normalized * step;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (!hasBeenHit && other.CompareTag("Player"))
        {
            isHitNow();
        }
    }

    /// <summary>
    /// Counts the orb for the run and raises OnOrbCollect, only while the runner is running. With
    /// withReturn the orb goes back to the pool; otherwise it is only hidden.
    /// </summary>
    public virtual void isHitNow(bool withReturn = true)
    {
        if (hasBeenHit || !GenericSingleton<MainLoop>.Instance.IsPlayerRunning)
            return;

        hasBeenHit = true;
        attracted = false;
        GenericSingleton<MainLoop>.Instance.FragmentsCollectedDuringRun++;
        GenericSingleton<MainLoop>.Instance.OnOrbCollect.Invoke();
        GenericSingleton<LaserSharpAchievementManager>.Instance.CheckFragmentSingleRunTimeAchievements();

        if (withReturn)
        {
            GenericSingleton<ObjectPooler>.Instance.ReturnFragment(gameObject);
        }
        else
        {
            gameObject.Deactivate();
        }
    }
}
