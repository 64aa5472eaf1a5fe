/*
 * Shows two speed-streak particle systems whose particle count follows a speed percentage. The
 * percent is scaled by tpercent, which stopEffectTemporarily drops to zero and a repeating invoke
 * raises back to 1. increasePercent grows the speed value only once that recovery has finished.
 */
using UnityEngine;
public class SpeedEffect : MonoBehaviour
{
    public float percent = 0;
    public GameObject streak1;
    public GameObject streak2;
    private ParticleSystem p1;
    private ParticleSystem p2;
    public float noEffectUpUntil = 0.1f;
    public float tpercent;
    public float backToPercentSpeed = 0.005f;
    public float backToPercentSteps = 0.002f;
    /// <summary>
    /// Accumulated speed from increasePercent; stopEffect clears percent but not this, so the next
    /// increase resumes from here.
    /// </summary>
    public float speedEffect_CurrentPercent = 0;
    private bool streakActive = false;

    void Start()
    {
        init();
    }
    private void init()
    {
        tpercent = 1f;
        p1 = streak1.GetComponent<ParticleSystem>();
        p2 = streak2.GetComponent<ParticleSystem>();
        setPercent(percent);
        setActiveStreaks(true);
    }
    /// <summary>
    /// percent keeps the raw value while p is scaled; nothing happens until init has fetched both
    /// systems. Example: p 0.6 gives tp 0.5 and 100 max particles, and p 1 gives 180.
    /// </summary>
    public void setPercent(float p)
    {
        percent = p;
        p = p * tpercent;
        if (p1 && p2)
        {
            if (p < noEffectUpUntil)
            {
                if (streakActive)
                {
                    setActiveStreaks(false);
                }
            }
            else
            {
                if (!streakActive)
                {
                    setActiveStreaks(true);
                }
                float tp = p - noEffectUpUntil;
                var main1 = this.p1.main;
                var main2 = this.p2.main;
                main1.maxParticles = Mathf.RoundToInt(tp * 200);
                main2.maxParticles = Mathf.RoundToInt(tp * 200);
            }
        }
    }
    public void setActiveStreaks(bool active)
    {
        this.p1.gameObject.SetActive(active);
        this.p2.gameObject.SetActive(active);
        this.streakActive = active;
    }
    public void updateAllFromEditor()
    {
        init();
        setPercent(percent);
    }
    public void stopEffect()
    {
        this.percent = 0;
        setPercent(percent);
    }


    public void backToPercentValue()
    {
        this.tpercent += backToPercentSteps;
        setPercent(percent);
        // CancelInvoke with no argument stops every invoke on this component, which ends the
        // recovery once tpercent is clamped to 1.
        if (tpercent >= 1.0f)
        {
            this.tpercent = 1f;
            this.CancelInvoke();
        }
    }

    public void stopEffectTemporarily()
    {
        this.tpercent = 0;
        // With the defaults, 0.002 every 0.005 s takes 500 ticks, about 2.5 s, to reach 1. A
        // recovery already running is restarted, not doubled.
        this.CancelInvoke("backToPercentValue");
        this.InvokeRepeating("backToPercentValue", backToPercentSpeed, backToPercentSpeed);
    }

    public void increasePercent()
    {
        if (this.tpercent >= 1.0f)
        {
            // Adds 0.015 times fixedDeltaTime per call; with fixedDeltaTime 0.02 that is 0.0003,
            // about 3,333 calls to go from 0 to 1.
            this.speedEffect_CurrentPercent = Mathf.Min(this.speedEffect_CurrentPercent + 0.015f * Time.fixedDeltaTime, 1f);
            setPercent(speedEffect_CurrentPercent);
        }
    }
    public void resetPercent()
    {
        this.speedEffect_CurrentPercent = 0;
        setPercent(0);
    }
}
