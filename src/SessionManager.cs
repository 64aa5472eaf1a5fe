/*
 * Treats a session as ongoing while fewer than sessionMaxMinuteTime minutes have passed since the
 * saved sessionStartTime. On Awake it starts a new session only once that span has run out. On
 * quit it stores the quit time in binary form and saves. It reads PlayerDataManager.playerData
 * directly, so that data must already be loaded.
 */
using MoreMountains.NiceVibrations;
using SA.Common.Pattern;
using System;
using UnityEngine;

public class SessionManager : GenericSingleton<SessionManager>
{
    public float sessionMaxMinuteTime = 30;
    public bool IsFirstImpression = true;
    /// <summary>
    /// With a 10:00 start, a check at 10:29 is still in session and one at 10:31 is not.
    /// </summary>
    public bool IsInSession => (DateTime.Now - PlayerDataManager.playerData.sessionStartTime).TotalMinutes < sessionMaxMinuteTime;

    protected override void Awake()
    {
        base.Awake();
        
        if (!IsInSession)
        {
            PlayerDataManager.playerData.sessionStartTime = DateTime.Now;
        }
    }

    protected override void OnApplicationQuit()
    {
        AnalyticsManager.Instance.FinishSession();
        
        PlayerDataManager.playerData.DateTimeQuitApplication = DateTime.Now.ToBinary();
        PlayerDataManager.SavePlayerData();
        print("Saving this date to prefs: " + DateTime.Now);
        base.OnApplicationQuit();
    }
}
