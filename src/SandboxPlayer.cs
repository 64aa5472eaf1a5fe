using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SandboxPlayer : MonoBehaviour
{
    public Animator PlayerAnimator;
    public SwooshEffect Swooshvfx;
    public GameObject WaveEffectContainer;
    public GameObject WaveEffect;

    public float horizontalSpeed = 5.0F;

    /// <summary>
    /// slashstate is 1-based: it picks state "SlashAnimation_N" and swoosh orientation N. The
    /// swoosh is skipped when fewer than N orientations exist.
    /// </summary>
    public void OnSlash(int slashstate)
    {
        PlayerAnimator.Play("SlashAnimation_" + slashstate);
        // Layer 1 is turned on only for the slash, then faded back to 0 by the coroutine.
        PlayerAnimator.SetLayerWeight(1, 1);

        //swoosheffect:
        if(Swooshvfx.Orientations.transform.childCount >= slashstate)
            Swooshvfx.DoSwoosh(slashstate);

        ActivateSlashWave();

        // The wait uses the length of the slash, on layer 1.
        float delay = PlayerAnimator.GetCurrentAnimatorStateInfo(1).length;
        StartCoroutine(stopSlashAnimAfterDelay(delay));
    }

    private void ActivateSlashWave()
    {
        PlayerAnimator.gameObject.AddChild(WaveEffect, false, false);
    }

    IEnumerator stopSlashAnimAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayerAnimator.SetLayerWeight(1, 0);
    }

    public void OnPlayAnim(string text)
    {
        // The float acts as a toggle: 0 becomes 1, and any other value becomes 0.
        var playing = PlayerAnimator.GetFloat(text);
        PlayerAnimator.SetFloat(text, playing == 0 ? 1 : 0);
    }

    public void OnPlayAnimBool(string text)
    {
        var playing = PlayerAnimator.GetBool(text);
        PlayerAnimator.SetBool(text, !playing);
    }

    private void Update()
    {
        // The turn is applied per frame with no deltaTime, so its rate follows the frame rate.
        float translation = horizontalSpeed * Input.GetAxis("Horizontal");
        PlayerAnimator.gameObject.transform.Rotate(0, translation, 0);
    }

}
