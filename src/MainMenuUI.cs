/*
 * Drives the main menu panel. On activation it fills in the fragment total, best score and shop
 * badge from the saved player data, and may open the customization panel. Each frame it then
 * watches for a tap within a screen-width limit, which starts a run. Starting a run hides the tap
 * panel and this panel, hands control to the main loop and records analytics. The leaderboard
 * button first connects to game services if needed, showing a loader that either a connection
 * callback or a seven-second timer closes.
 */
using System.Linq;
using DG.Tweening;
using MoreMountains.NiceVibrations;
using FennoTor.SwipeController;
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuUI : SlideInOutUI
{
    public UIPanel TapPanel;
    public Text    OrbsCounter;
    public Text    BestScore;
    public GameObject BestScoreIcon;
    public GameObject RemoveAdsIcon;
    public GameObject ShopCounter;
    public CustomizationUI custUI;

    public bool OpenCustomizationPanelOnActivate = false;
    /// <summary>
    /// Shared across all instances; -1 marks the tap limit as not yet computed.
    /// </summary>
    public static float MaxTapX = -1f;

    /// <summary>
    /// Computes the limit once and caches it: screen width minus this panel's width, converted to
    /// pixels by the root canvas scale factor. For example, 1080 - 400 × 1.5 = 480. A negative
    /// result is not cached and is recomputed on the next read, and a later resolution change is
    /// not picked up.
    /// </summary>
    public float GetMaxTap
    {
        get
        {
            if (MaxTapX < 0)
            {
                MaxTapX = Screen.width - GetComponent<RectTransform>().rect.size.x * transform.root.GetComponent<Canvas>().scaleFactor;
            }

            return MaxTapX;
        }
    }

    /// <summary>
    /// Holds the running loader timeout so that a repeated leaderboard click can stop the older
    /// timer before starting a new one.
    /// </summary>
    Coroutine safeGuardRoutine;

    void OnEnable()
    {
        if (PlayerDataManager.playerData.IsPremiumUser)
            RemoveAdsIcon.Deactivate();
    }

    public void OnPanelActivate()
    {
        custUI.Init();
        // A high score of 0 means none is recorded, so both the icon and the score text's parent
        // are hidden.
        BestScoreIcon.SetActive(PlayerDataManager.playerData.HighScore != 0);
        BestScore.transform.parent.gameObject.SetActive(PlayerDataManager.playerData.HighScore != 0);
        // Shows grouped thousands, so 12345 appears as 12,345 with the current culture's group
        // separator.
        OrbsCounter.SetText(PlayerDataManager.playerData.TotalFragments.ToString("#,##0"));
        if (PlayerDataManager.playerData.HighScore != 0)
            BestScore.SetText(PlayerDataManager.playerData.HighScore);
        // Consumes the flag set by OpenCustomizationUIOnStart, so the customization panel opens on
        // this activation only.
        CheckIfShopNeedsToBeOpened();
        SetShopCounter();
        TapPanel.ActivatePanel();
        DisableGameObjectOnDeactivation = true;
    }

    public void SetShopCounter()
    {
        // Counts the entries whose value is false. OrbsMeter adds newly unlocked items as false,
        // so they show up here: three such entries put 3 on the badge.
        int count = PlayerDataManager.playerData.PurchasableItems.Where(x => x.Value == false).ToList().Count;
        if (count > 0)
        {
            ShopCounter.Activate();
            ShopCounter.transform.GetChild(0).GetComponent<Text>().SetText(count);
        }
        else
        {
            ShopCounter.Deactivate();
        }
    }

    void Update()
    {
        // Taps are ignored while the loader overlay is up, so a tap during a leaderboard
        // connection cannot start a run.
        if (IsPanelActive &&
            !UILoader.Instance.IsPanelActive &&
            SwipeController.Instance.isTapPressWithMaxX(GetMaxTap))
        {
            StartGame();
        }
    }

    public void StartGame()
    {
        // The menu flag is cleared before the slash event fires and the run starts, so anything
        // they call reads IsMainMenu as false.
        GenericSingleton<MainLoop>.Instance.IsMainMenu = false;
        GenericSingleton<MainLoop>.Instance.OnUISlash.Invoke();
        TapPanel.Deactivate();
        GenericSingleton<MainLoop>.Instance.startGame();
        DeactivatePanel();
        GenericSingleton<AnalyticsManager>.Instance.TrackMenuHome("Launch_Game");
        GenericSingleton<AnalyticsManager>.Instance.TrackScreen("In_game");
        GenericSingleton<AnalyticsManager>.Instance.StartRun();
    }

    public void OpenCustomizationUIOnStart()
    {
        OpenCustomizationPanelOnActivate = true;
    }

    public void CheckIfShopNeedsToBeOpened()
    {
        if (OpenCustomizationPanelOnActivate)
        {
            OpenCustomizationPanelOnActivate = false;
            custUI.ActivatePanel();
        }
    }

    public void OnClickLeaderboard()
    {
        if (Application.isEditor || !Utilities.IsGameServicesAvailable())
            return;
        MMVibrationManager.Haptic(HapticTypes.Selection);
        UILoader.Instance.StartLoader(string.Empty);
        GenericSingleton<AnalyticsManager>.Instance.TrackScreen("Ranking");
        // When not connected, the leaderboard is shown from the connection callback instead of
        // right away.
        if (!Singleton<UM_GameServiceManager>.Instance.IsConnected)
        {
            UM_GameServiceManager.OnPlayerConnected += () =>
            {
                // Setting the static delegate to null drops this handler and any other subscriber,
                // so it runs once per connection attempt.
                UM_GameServiceManager.OnPlayerConnected = null;
                UILoader.Instance.StopLoader(false);
                Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
            };

            UM_GameServiceManager.OnPlayerDisconnected += () =>
            {
                UM_GameServiceManager.OnPlayerDisconnected = null;
                UILoader.Instance.StopLoader(false);
            };

            Singleton<UM_GameServiceManager>.Instance.Connect();


            if (safeGuardRoutine != null)
                StopCoroutine(safeGuardRoutine);

            // If neither callback fires, the loader would stay up, so this timer closes it.
            safeGuardRoutine = StartCoroutine(closeLoaderAfterDelay());
        }
        else
        {
            Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
            UILoader.Instance.StopLoader(false);
        }
    }

    public System.Collections.IEnumerator closeLoaderAfterDelay()
    {
        // After seven seconds the loader is closed, but only if there is still no connection; a
        // successful connection was already handled by its callback.
        yield return new WaitForSeconds(7f);

        if(!Singleton<UM_GameServiceManager>.Instance.IsConnected)
            UILoader.Instance.StopLoader(false);

        yield return null;
    }

    public void OnClickRemoveAds()
    {
        // In the editor the click does nothing at all, including the haptic and the analytics
        // call.
        if (Application.isEditor)
            return;
        MMVibrationManager.Haptic(HapticTypes.Selection);
        UILoader.Instance.StartLoader(string.Empty);
        GenericSingleton<AnalyticsManager>.Instance.TrackScreen("Remove_ads");
        UILoader.Instance.StopLoader(false);
    }

    public void LoginToGameServices()
    {
        Singleton<UM_GameServiceManager>.Instance.Connect();
    }
}
