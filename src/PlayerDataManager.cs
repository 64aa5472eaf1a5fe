/*
 * Keeps the one PlayerData in a static field that any code can read, loads it when the component
 * is enabled, and saves it on request. CustomizationData stores the equipped name and owned names
 * for one cosmetic category.
 */
using Firebase.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable] public class CustomizationData 
{
    public string CurrentSet = string.Empty;
    public List<string> OwnedSets = new List<string>();
}

public class PlayerDataManager : MonoBehaviour
{
    public static PlayerData playerData;
    private void OnEnable()
    {
        LoadPlayerData();
    }
    public static int GetItemCount()
    {
        if (playerData == null)
        {
            return 0;
        }

        // Counts owned sets across the three categories, so a new player has 3.
        return playerData.Skins.OwnedSets.Count + playerData.Trails.OwnedSets.Count + playerData.Weapons.OwnedSets.Count;
    }
    public static void LoadPlayerData()
    {
        playerData = Utilities.Load("PlayerData") as PlayerData;

        // A null result from the load starts a new player. Each category gets its default set,
        // which is both equipped and owned, because the assignment returns the value that is
        // added.
        if (playerData == null)
        {
            playerData = new PlayerData();
            playerData.Skins.OwnedSets.Add(playerData.Skins.CurrentSet = "P1_L1");
            playerData.Trails.OwnedSets.Add(playerData.Trails.CurrentSet = "Trail_Base_Blue");
            playerData.Weapons.OwnedSets.Add(playerData.Weapons.CurrentSet = "W_CG_1");
        }
    }

    public static void SavePlayerData()
    {
        try
        {
            Utilities.Save(playerData, "PlayerData");
        }
        catch (Exception e)
        {
            if (AnalyticsManager.Instance.isReady)
            {
                FirebaseAnalytics.LogEvent("Save Error", "JsonSaveErrorMessage", e.Message);
            }
        }
    }
}
