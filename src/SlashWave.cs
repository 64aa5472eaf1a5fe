/*
 * Plays a timed slash effect. A DOTween sequence moves the trail into place, shows and then hides
 * a spawn effect, and then plays the sword particles and stops the trail. At a precomputed time,
 * the sword effect dissolves and the object destroys itself.
 */
using System.Linq;
using DG.Tweening;
using NobleMuffins.TurboSlicer;
using NobleMuffins.TurboSlicer.Examples.TouchSlicer;
using UnityEngine;

public class SlashWave : MonoBehaviour
{
    public ParticleSystem Trail;
    public ParticleSystem SwordSpawnEffect;
    public ParticleSystem Sword;
    public ParticleSystem SwordEffect;
    public ParticleSystemRenderer SwordMesh;

    public SlashWaveEditor SlashWaveParameters = new SlashWaveEditor();

    private void Start()
    {
        // This is the absolute sequence time for the dissolve callback: a 0.5 move, delays of 0.2
        // and 0.3, and a 0.4 keyframe time give 1.4 s. KeyFrameToUse must index an existing key on
        // the curve.
        var duration = SlashWaveParameters.SlashTrailMoveTime + SlashWaveParameters.DelayBeforeSwordSpawnEffect +
            SlashWaveParameters.DelayBeforeSwordSpawn + SwordEffect.rotationOverLifetime.x.curve.keys[SlashWaveParameters.KeyFrameToUse].time;
        // Gives the sword particles the same mesh as the player's sword.
        SwordMesh.mesh = GenericSingleton<MainLoop>.Instance.player.GetComponent<PlayerManager>().playerSword
            .GetComponent<MeshFilter>().sharedMesh;
        // A zero duration tween turns the sword to the current slash angle.
        Sword.transform.DOLocalRotate(new Vector3(0, 0, TargetSlicer.SlashAngle), 0);
        
        // Easing applies to the trail move only, so intervals and callbacks fire on time.
        DOTween.Sequence().Append(transform.DOLocalMove(new Vector3(0, TargetSlicer.SlashDistanceFromPlayerY, TargetSlicer.SlashDistanceFromPlayerZ + 2), SlashWaveParameters.SlashTrailMoveTime).SetEase(SlashWaveParameters.EaseType))
            .AppendInterval(SlashWaveParameters.DelayBeforeSwordSpawnEffect)
            .AppendCallback(() => SwordSpawnEffect.gameObject.Activate())
            .AppendCallback(() => SwordSpawnEffect.Play())
            .AppendInterval(SlashWaveParameters.DelayBeforeSwordSpawn)
            .AppendCallback(() => SwordSpawnEffect.gameObject.Deactivate())
            .AppendCallback(() => Sword.gameObject.Activate())
            .AppendCallback(() => GenericSingleton<MainLoop>.Instance.OnSlashWaveSlash.Invoke())
            .AppendCallback(() => Sword.Play())
            .AppendCallback(() => Trail.Stop())
            .AppendInterval(SlashWaveParameters.DelayAfterSwordSpawn)
            .InsertCallback(duration, () =>
            {
                var effectRenderer = SwordEffect.GetComponent<Renderer>() as ParticleSystemRenderer;
                // Tweens the material property up to 1 over DissolveOutTime, and destroys the
                // object only once that tween completes.
                effectRenderer.material.DOFloat(1, "Vector1_604B1C0F", SlashWaveParameters.DissolveOutTime).OnComplete(() =>
                    Destroy(gameObject));
            })
            .Play();
    }
}
