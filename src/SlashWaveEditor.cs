using System;
using DG.Tweening;

/// <summary>
/// Serializable so Unity can show and save these timings as a nested field.
/// </summary>
[Serializable]
public class SlashWaveEditor
{
    //Creation of the slashwave
    //the duration of the slahwave trail move
    public float SlashTrailMoveTime = 0.2f;
    /// <summary>
    /// DOTween ease used for the trail move.
    /// </summary>
    public Ease EaseType = Ease.Linear;
    //tthe starting delay before spawning the swords
    public float DelayBeforeSwordSpawn = 0.15f;
    //time to wait after the swords have spawned before starting the dissolve
    public float DelayAfterSwordSpawn = 0.5F;
    //the duration of the dissolve
    public float DissolveOutTime;
    //the delay before the spawn effect on sword
    public float DelayBeforeSwordSpawnEffect=0;
    public int KeyFrameToUse;
}
