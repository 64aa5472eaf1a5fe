/*
 * Pickups that grant a timed bonus, either invincibility or magnet, when a Player-tagged collider
 * enters their trigger. Static fields are shared by every pickup: the running bonus type and the
 * on-player effect instances, which the first enabled pickup of each type creates under the player
 * and hides. A pickup first stops any running bonus, then starts its own, which sets god mode or
 * starts the magnet, shows the matching effect and asks MainLoop to schedule the stop after the
 * scaled duration. The pickup then spawns a collected effect, shrinks to zero and deactivates its
 * collider.
 */
using DG.Tweening;
using UnityEngine;

public class Bonus : Spawner
{
    public Bonus.BonusType type;
    [HideInInspector]
    public float bonusDuration = 10f;
    private string PlayerTag = "Player";
    /// <summary>
    /// Points at whichever on-player effect is shown now; addOnPlayerEffect writes each new
    /// instance here before callers copy it into the per-type fields.
    /// </summary>
    private static GameObject onPlayerVFX;
    /// <summary>
    /// None, the enum's default, means no bonus is running; stopBonusNow reads this to choose what
    /// to undo.
    /// </summary>
    public static Bonus.BonusType currentBonusInProgress;
    private static GameObject onPlayerVFX_Inv;
    private static GameObject onPlayerVFX_Mag;
    /// <summary>
    /// Scales every bonus duration, e.g. 10 * 1.5 gives a 15 second bonus.
    /// </summary>
    public static float BonusDurationFactor = 1f;
    private static string invincibleTag = "Invincible";

    private LODGroup lodGroup;

    // ------- Common functions -------

    private void OnTriggerEnter(Collider other)
    {
        if (other && other.CompareTag(PlayerTag) == true)
        {
            GenericSingleton<MainLoop>.Instance.AudioController.TriggerAudio("Bonus");
            // Stopping first undoes the old bonus before currentBonusInProgress is overwritten;
            // otherwise a magnet taken during invincibility would leave GodMode on.
            stopBonusNow();
            startThisBonusNow();
            doScaleOut();
            // disable the collider
            Collider collider = gameObject.GetComponent<Collider>();
            if (collider)
            {
                collider.Deactivate();
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Visuals start hidden; spawn shows them.
        activateBonus(false);
        lodGroup = GetComponent<LODGroup>();
        // add the on player effect to the player on the first time calling this function for each type of bonus ///
        if (this.type == Bonus.BonusType.Invincibility && Bonus.onPlayerVFX_Inv == null)
        {
            Bonus.addOnPlayerEffect(GenericSingleton<Config>.Instance.Prefabs.prefab_Bonus1_OnPlayerVFX);
            // addOnPlayerEffect only fills the shared field, so the instance is kept per type to
            // let later pickups of this type skip creating it.
            Bonus.onPlayerVFX_Inv = Bonus.onPlayerVFX;
            Bonus.onPlayerVFX_Inv.Deactivate();
        }
        else if (this.type == Bonus.BonusType.Magnet && Bonus.onPlayerVFX_Mag == null)
        {
            Bonus.addOnPlayerEffect(GenericSingleton<Config>.Instance.Prefabs.prefab_Bonus2_OnPlayerVFX);
            Bonus.onPlayerVFX_Mag = Bonus.onPlayerVFX;
            Bonus.onPlayerVFX_Mag.Deactivate();
        }
    }

    [ContextMenu("Spawn")]
    public override void spawn()
    {
        activateBonus(true);
    }

    public void activateBonus(bool enabled)
    {
        // Only direct children are toggled, so the root object, its collider and this script stay
        // enabled.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(enabled);
        }
    }

    public void doScaleOut()
    {
        float duration = 0.6f;
        if (gameObject)
        {
            Vector3 pos = this.transform.position;
            pos.y -= 0.5f; // set effect pos on the ground
            GameObject effect = GameObject.Instantiate(GenericSingleton<Config>.Instance.Prefabs.prefab_Currency_Collected.gameObject, pos, Quaternion.identity);
            effect.Activate();
            // The tween shrinks the pickup over 0.6 seconds without destroying it.
            gameObject.transform.DOScale(Vector3.zero, duration);
        }
    }

    public static void addOnPlayerEffect(GameObject prefab)
    {
        Transform player_transform = GenericSingleton<MainLoop>.Instance.player.transform;
        Vector3 position = player_transform.position;
        position.y += 0.4f; // set effect pos on player
        position.x += 0.1f; // set effect pos on player
        // Parented to the player so it follows the player, offset 0.4 up and 0.1 along x, with the
        // player's rotation.
        Bonus.onPlayerVFX = GameObject.Instantiate(prefab, position, player_transform.rotation, player_transform);
    }

    public static void stopOnPlayerEffect()
    {
        // The shared reference is cleared, but the per-type instances are only hidden so
        // startBonusNow can show them again.
        if (Bonus.onPlayerVFX)
        {
            Bonus.onPlayerVFX.Deactivate();
            Bonus.onPlayerVFX = null;
        }

        if (Bonus.onPlayerVFX_Inv)
        {
            Bonus.onPlayerVFX_Inv.Deactivate();
        }

        if (Bonus.onPlayerVFX_Mag)
        {
            Bonus.onPlayerVFX_Mag.Deactivate();
        }
    }

    public void startThisBonusNow()
    {
        Bonus.startBonusNow(this.type, this.bonusDuration);
    }

    public static void startBonusNow(Bonus.BonusType type, float bonusDuration)
    {
        // do nothing when bonus None
        if (type == Bonus.BonusType.None)
            return;

        // activate the right on player effect
        if (type == Bonus.BonusType.Invincibility)
        {
            GameLoader.CurrentGameConfig.GodMode = true;
            if (Bonus.onPlayerVFX_Mag)
            {
                Bonus.onPlayerVFX_Mag.Deactivate();
            }
            // A revive grants invincibility even when no pickup of that type has made its effect yet.
            if (Bonus.onPlayerVFX_Inv == null)
            {
                Bonus.addOnPlayerEffect(GenericSingleton<Config>.Instance.Prefabs.prefab_Bonus1_OnPlayerVFX);
                Bonus.onPlayerVFX_Inv = Bonus.onPlayerVFX;
            }
            // The invincibility effect becomes the shown one, while the magnet effect was hidden
            // above.
            Bonus.onPlayerVFX = Bonus.onPlayerVFX_Inv;
            Bonus.onPlayerVFX.Activate();
        }
        else if (type == Bonus.BonusType.Magnet)
        {
            GenericSingleton<MainLoop>.Instance.startMagnet();
            GenericSingleton<MainLoop>.Instance.changeMagnet(1.0f);
            if (Bonus.onPlayerVFX_Inv)
            {
                Bonus.onPlayerVFX_Inv.Deactivate();
            }
            Bonus.onPlayerVFX = Bonus.onPlayerVFX_Mag;
            Bonus.onPlayerVFX.Activate();
        }

        Bonus.currentBonusInProgress = type;
        // The stop is scheduled with the scaled time, e.g. 10 * 1 gives 10 seconds.
        GenericSingleton<MainLoop>.Instance.programStopCurrentBonus(bonusDuration * Bonus.BonusDurationFactor);
    }

    public static void stopBonusNow()
    {
        // dont do anything if no bonus started
        if (Bonus.currentBonusInProgress == Bonus.BonusType.None)
            return;

        if (Bonus.currentBonusInProgress == Bonus.BonusType.Invincibility)
        {
            GameLoader.CurrentGameConfig.GodMode = false;
            // Kills DOTween tweens identified by the Invincible string.
            DOTween.Kill(Bonus.invincibleTag);
        }
        else if (Bonus.currentBonusInProgress == Bonus.BonusType.Magnet)
        {
            GenericSingleton<MainLoop>.Instance.stopMagnet();
        }
        Bonus.stopOnPlayerEffect();
        // Resetting to None makes further calls return early until a new bonus starts.
        Bonus.currentBonusInProgress = Bonus.BonusType.None;
    }

    public enum BonusType
    {
        None,
        Invincibility,
        Magnet
    }
}
