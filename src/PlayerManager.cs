/*
 * Drives the player character's slash animation, death sequence and respawn reset through its
 * Animator, Rigidbody and mesh material. playSlashAnim plays one of seven slash clips on animator
 * layer 1, and a coroutine sets that layer's weight back to 0 after the clip length. playDie
 * freezes the body, spawns effects and dissolves the mesh. stopPlayDie undoes those changes, and
 * savedConstraints carries the Rigidbody constraints from one to the other.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using MoreMountains.TopDownEngine;

public class PlayerManager : MonoBehaviour
{
	public float dieDuration;

	[Header("References")]
	public GameObject playerMesh;
    public GameObject playerSword;
    public GameObject TrailHolder;

    [SerializeField] public GameObject SlashWave;

    private Rigidbody rb;
	private Animator animator;
	/// <summary>
	/// Drops new slash requests until noSlashingAnim clears it.
	/// </summary>
	private bool slashAnimInProgress;
    private SwooshEffect SwooshVfx = null;
    RigidbodyConstraints savedConstraints;

	void Start()
	{
		rb = GetComponent<Rigidbody>();
		animator = GetComponent<Animator>();

        if (SwooshVfx == null)
        {
            var vfx = GameObject.Instantiate(Config.Instance.SwooshVfx, this.gameObject.transform);
            SwooshVfx = vfx.GetComponent<SwooshEffect>();
        }

        noSlashingAnim();
	}

	public void playSlashAnim()
	{
		if (!slashAnimInProgress)
		{
            slashAnimInProgress = true;

            //Slashing anim
            int slashNumber = Random.Range(1, 8);
            animator.Play("SlashAnimation_" + slashNumber);
            animator.SetLayerWeight(1, 1f);

            //VFX
            SwooshVfx.DoSwoosh(slashNumber);
            if (!MainLoop.Instance.IsMainMenu) { ActivateSlashWave(); }

            //Delay before ending animation: the slash plays on layer 1
            float delay = animator.GetCurrentAnimatorStateInfo(1).length;
            StartCoroutine(stopSlashAnimAfterDelay(delay));
        }
	}

    private void ActivateSlashWave()
    {
        gameObject.AddChild(SlashWave, false);
    }

    public void noSlashingAnim()
	{	
		animator.SetLayerWeight(1, 0f);
		slashAnimInProgress = false;
	}

	private IEnumerator stopSlashAnimAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		noSlashingAnim();
	}

	public float playDie()
	{
        savedConstraints = rb.constraints;
        rb.constraints = RigidbodyConstraints.FreezeAll;

        MainLoop.Instance.speedEffect.stopEffect();
        Bonus.stopBonusNow();

		var effect = GameObject.Instantiate(Config.Instance.PlayerOnDeathVfx, transform.position, transform.rotation);
		effect.Activate();
		// The death effect is destroyed after a fixed 5 seconds, whatever dieDuration is.
		DOTween.Sequence().AppendInterval(5).AppendCallback(()=>
		{
			Destroy(effect);
		}).Play();

		animator.Play("Crouching");
		animator.SetLayerWeight(1, 0f);

        
		// Tweens the material value to 1 over dieDuration, and only then hides the mesh and sword;
		// callers get dieDuration back so they can wait for it.
		playerMesh.GetComponent<Renderer>().material.DOFloat(1, "Vector1_1FBF2DFF", dieDuration).OnComplete(()=>
		{
            TrailHolder.transform.parent = transform; //Detatch from Player to keep trail after death if has one
			playerMesh.Deactivate();
			playerSword.Deactivate();
		});

		MMVibrationManager.Haptic(HapticTypes.Failure);

		return dieDuration;
	}

	public void stopPlayDie()
	{
		// A value of 0 is RigidbodyConstraints.None, so saved constraints are restored only when
		// something other than None was stored.
		if(savedConstraints != 0)
		{rb.constraints = savedConstraints;}
        clearTrail();
		// A zero-length tween, so the reparenting and reactivation run from its completion
		// callback.
		playerMesh.GetComponent<Renderer>().material.DOFloat(0, "Vector1_1FBF2DFF" , 0f).OnComplete(()=>
		{
            TrailHolder.transform.parent = playerMesh.transform;
            playerMesh.Activate();
			playerSword.Activate();
		});
    }

    public void clearTrail()
    {
        TrailRenderer trail = TrailHolder.GetComponentInChildren<TrailRenderer>();
        if (trail){trail.Clear(); }
    }

    public void debugStopImmediately()
	{
        // Saves the constraints too, so a later stopPlayDie can restore them; the animator and
        // kinematic flag are not reset there.
        savedConstraints = rb.constraints;
        //Need to freeze rotation manually so character boumps don't make it rotate on Z.
        rb.constraints = RigidbodyConstraints.FreezeAll;
        animator.enabled = false;
		rb.isKinematic = true;
	}
}
