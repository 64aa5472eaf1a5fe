using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// This script can set its slices to debris after a delay .
/// It can also spawn orbs when sliced.
/// </summary>
public class Debriable : MonoBehaviour
{
    public bool isDebris;
    public Transform FragmentParent;

    public static float GeneratedFragmentOnSlashFactor = 1f;

    public static Dictionary<string, int> SliceCounter = new Dictionary<string, int>();

    /// <summary>
    /// don't set isDebri to true at the object creation.
    /// </summary>
    /// <param name="delayScaleOut">True if the slice should Scaled Out , if it is not true</param>
    public void SetAsDebris(bool delayScaleOut = true)
    {
        // Set before anything else so the delayed callback in setAsDebrisAfterDelay, which checks
        // isDebris, will not convert this piece a second time.
        isDebris = true;

        var rb = GetComponent<Rigidbody>();
        if (rb)
        {
            // Dropping every constraint lets the piece tumble freely; a live enemy keeps rotation
            // and one position axis frozen.
            rb.constraints = RigidbodyConstraints.None;
            if (rb.isKinematic)
            {
                rb.isKinematic = false;
            }
        }

        // Moving to the level layer takes the piece out of the enemy and obstacle layers that live
        // enemies react to.
        gameObject.layer = Config.levelLayer;
        programScaleOut(delayScaleOut);
    }

    public int prevIdForDestroying;

    public void programScaleOut(bool delayScaleOut)
    {
        Sequence seq;
        // Cancels any scale-out scheduled earlier, so calling this again restarts the timer
        // instead of stacking two destroy sequences.
        DOTween.Kill(prevIdForDestroying.ToString(), false);
        // With a delay the piece lingers 5 to 7 seconds before shrinking; without it the shrink
        // starts at once.
        float delay = (delayScaleOut) ? 5f + UnityEngine.Random.Range(0, 2f) : 0;
        float fadeDuration = 1f;
        seq = DOTween.Sequence()
            .AppendInterval(delay)
            .AppendCallback(() =>
            {
                if (this.gameObject != null)
                {
                    this.gameObject.transform.DOScale(Vector3.zero, fadeDuration);
                }
            })
            .AppendInterval(fadeDuration)
            .AppendCallback(() =>
            {
                if (this.gameObject != null)
                {
                    MeshCollider meshCollider = this.gameObject.GetComponentInChildren<MeshCollider>();
                    // Meshes produced by slicing are not owned by any asset, so they are destroyed
                    // here before the object, or they would stay in memory.
                    if (meshCollider && meshCollider.sharedMesh) Destroy(meshCollider.sharedMesh);
                    MeshFilter[] meshFilterArray = this.gameObject.GetComponentsInChildren<MeshFilter>();
                    if (meshFilterArray != null)
                    {
                        for (int i = 0; i < meshFilterArray.Length; ++i)
                        {
                            if (meshFilterArray[i].sharedMesh) Destroy(meshFilterArray[i].sharedMesh);
                        }
                    }

                    Destroy(this.gameObject);
                }
            });
        // The id is this piece's own (even here, odd for the delayed conversion), so a Kill by id
        // cancels no other piece's sequence.
        prevIdForDestroying = GetInstanceID() * 2;
        seq.SetId(prevIdForDestroying.ToString());
    }

    public void setAsDebrisAfterDelay()
    {
        // Cancels the pending conversion scheduled by an earlier call, keeping at most one per
        // piece.
        DOTween.Kill(prevIdForSettingAsDebris.ToString(), false);
        float delay = 5f + UnityEngine.Random.Range(0, 2f);

        Sequence seq = DOTween.Sequence()
            .AppendInterval(delay)
            .AppendCallback(() =>
            {
                // The piece may have become debris another way during the delay; converting again
                // would restart its scale-out.
                if (this.gameObject != null && !isDebris)
                {
                    // False means the shrink starts immediately, since this piece has already
                    // waited 5 to 7 seconds.
                    SetAsDebris(false);
                }
            });
        prevIdForSettingAsDebris = GetInstanceID() * 2 + 1;
        seq.SetId(prevIdForSettingAsDebris.ToString());
    }

    public int prevIdForSettingAsDebris;

    public int Frags_MainHit = 15;
    public int Frags_SubHit = 1;

    private void Start()
    {
        // Assumes this object sits at least two levels deep; orbs are parented to the grandparent
        // so they outlive this piece.
        FragmentParent = gameObject.transform.parent.parent;
    }

    /// <summary>
    /// This routine will generate orbs attracted to the player.
    /// </summary>
    public IEnumerator generateAttractedOrbs(int numberOfFrags, Vector3 position, bool withFactor = false)
    {
        int total = numberOfFrags;
        if (withFactor)
        {
            // The cast truncates, for example 15 fragments with a factor of 0.5 gives 7 orbs, and
            // a factor below 1/15 gives none.
            total = (int)(numberOfFrags * GeneratedFragmentOnSlashFactor);
        }
        else
        {
            total = numberOfFrags;
        }
        for (int i = 0; i < total; i++)
        {
            //use object pool
            var go = GenericSingleton<ObjectPooler>.Instance.GetFragment();
            go.transform.parent = FragmentParent;

            go.transform.position = position;
            var frag = go.GetComponent<Fragment>();
            frag.spawn();
            frag.playAttractToPlayerAnim();
            // Spawns one orb per frame to spread pooling and animation cost across frames.
            yield return null;
        }
    }

    private void OnDestroy()
    {
        // Stops tweens on the transform, such as the scale-out, and this piece's sequences, so none
        // keep running on a destroyed object.
        transform.DOKill(); //kill all tween if killed
        DOTween.Kill(prevIdForDestroying.ToString(), false);
        DOTween.Kill(prevIdForSettingAsDebris.ToString(), false);
    }


}
