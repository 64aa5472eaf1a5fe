/*
 * Produces the feedback for a slice of an enemy object, branching on whether the sliced object is
 * debris. A main slice does several things: it counts the kill, vibrates, spawns hit, death, slash
 * and impact effects, starts orb generation, and tracks quick slash combos in two private fields.
 * A debris slice raises the shared per-name count in Debriable.SliceCounter, spawns orbs only for
 * the first few hits, and rewards long sub-slice chains. GenerateEffect instantiates each effect
 * prefab and, when given a time, destroys it through a DOTween sequence.
 */
using DG.Tweening;
using static LaserSharpAchievementManager;
using MoreMountains.NiceVibrations;
using NobleMuffins.TurboSlicer.Examples.TouchSlicer;
using UnityEngine;

public class VisualEffectManager : GenericSingleton<VisualEffectManager>
{
    private float slashSequenceTime;
    private int slashSequenceCounter;

    public float NumberOfHitsUntilFragsGetGenerated = 2;
    public float DelayBeforeDeathEffectIsPlayed = 0.5f;

    public void OnEnemySlash(Debriable slashObject, Vector3 position)
    {
        var mainOrSubSlash = !slashObject.isDebris;

        MainLoop.Instance.OnEnemySlash.Invoke();
        if (mainOrSubSlash)
        {
            if(!GenericSingleton<MainLoop>.Instance.tutorialIsInProgress())
                AnalyticsManager.Instance.IncrementeEnemyKillCount();

            // The counter key is the text after the first colon in the object name, and a name
            // with no colon makes this index throw.
            var currentSlicedObject = slashObject.gameObject.name.Split(':')[1];
            // A main slice seeds a new key with 1 and later sub-slices increment it, so the
            // achievement is only unlocked by a main slice on a name already counted to 10 or
            // more.
            if (!Debriable.SliceCounter.ContainsKey(currentSlicedObject))
            {
                Debriable.SliceCounter.Add(currentSlicedObject, 1);
            } else if (Debriable.SliceCounter[currentSlicedObject] >= 10)
            {
                UM_GameServiceManager.Instance.UnlockAchievement(EAchievements.Slash5.ToString());
            }
            
            MMVibrationManager.Haptic(HapticTypes.HeavyImpact);
            
            GenerateEffect(position, Quaternion.identity, Config.Instance.MainHit);
            var enemy = slashObject.gameObject.GetComponent<Enemy>();
            if (enemy != null)
            {
                // The death effect appears DelayBeforeDeathEffectIsPlayed seconds later (0.5 by
                // default). No time is passed, so GenerateEffect schedules no destruction for it.
                DOTween.Sequence().AppendInterval(DelayBeforeDeathEffectIsPlayed).AppendCallback(() =>
                {
                    GenerateEffect(position, Quaternion.identity, Config.Instance.EnemyOnDeathEffect);
                });

                if (enemy.isTutorialEnemy)
                {
                    GenericSingleton<MainLoop>.Instance.slicedThis(slashObject.gameObject);
                }
            }

            // Rotates the slash effect about Z by 90 degrees plus the slicer's current angle. It
            // passes the particle system's main duration so the instance is destroyed after that
            // many seconds.
            GenerateEffect(position, Quaternion.Euler(new Vector3(0, 0, 90 + TargetSlicer.SlashAngle)), Config.Instance.SlashVfx, Config.Instance.SlashVfx.GetComponent<ParticleSystem>().main.duration);
            GenerateEffect(position, Quaternion.identity, Config.Instance.ImpactVfx, Config.Instance.ImpactVfx.GetComponent<ParticleSystem>().main.duration);

            //Generating fragments
            StartCoroutine(slashObject.generateAttractedOrbs(slashObject.Frags_MainHit - slashObject.Frags_SubHit,
                position, true));
            
            // The gap is checked from the second main slice on. Example: slices at t=0, 1, 2, 3
            // reach the check with counts 0, 1, 2, 3, so the slice at t=3 rewards a combo of 3.
            if (slashSequenceCounter > 0)
            {
                var diff = Time.time - slashSequenceTime;

                // A gap of 3 seconds or more resets the chain to 0, and the increment below then
                // restarts it at 1.
                if (diff < 3f)
                {
                    if(slashSequenceCounter > 2)
                        GenericSingleton<MainLoop>.Instance.StylizedText.RewardSlashCombo(slashSequenceCounter);
                } else
                {
                    slashSequenceCounter = 0;
                }
            }

            slashSequenceTime = Time.time;
            slashSequenceCounter++;
        } else
        {
            var currentSlicedObject = slashObject.gameObject.name.Split(':')[1];
            // Indexes without a lookup check, so it depends on a main slice having added this key
            // first.
            Debriable.SliceCounter[currentSlicedObject]++;
            
            var currentObjectSlicedSoFar = Debriable.SliceCounter[currentSlicedObject];
            // The main slice leaves the count at 1, so with the default of 2 only the first
            // sub-slice (count 2) generates orbs; the next one (count 3) does not.
            if (currentObjectSlicedSoFar <= NumberOfHitsUntilFragsGetGenerated)
            {
                StartCoroutine(slashObject.generateAttractedOrbs(slashObject.Frags_SubHit, position, false));
            }
            
            // A count of 5 is the main slice plus four sub-slices, so rewards start on the fourth
            // sub-slice.
            if(currentObjectSlicedSoFar >= 5)
                GenericSingleton<MainLoop>.Instance.StylizedText.RewardSubSlashes(currentObjectSlicedSoFar);
        }
    }

    private void GenerateEffect(Vector3 position, Quaternion rotation, GameObject effect, float time = -1)
    {
        var fx = Instantiate(effect, position, rotation);
        // With the default -1, the instance stays in the scene.
        if (time >= 0)
        {
            DOTween.Sequence().AppendInterval(time).AppendCallback(() =>
            {
                Destroy(fx);
            }).Play();
        }
    }
}
