/*
 * Backs the options panel. Init copies the saved sound, music and vibration settings into the
 * toggles, and each toggle handler writes the new state back, saves the player data and applies
 * it. The toggles express the off state, so every stored flag is the inverse of its toggle. Other
 * buttons open the store page or external links, restore purchases, ask for feedback through
 * popups, or replay the tutorial by going back and starting a run from the main menu. When the
 * game config asks for it, a line of device and graphics details is also shown.
 */
using System.Text;
using MoreMountains.NiceVibrations;
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.UI;

public class OptionsUI : SlideInOutUI
{
    [Header("Toggles")]
    public Toggle SoundOffToggle;
    public Toggle MusicOffToggle;
    public Toggle VibrationOffToggle;

    [Space]
    public Text GraphicQuality;
    public GameObject RestorePurchasesButton;
    public Button BackButton;

    public MainMenuUI MainMenu;

    public string
        LikeUsLink;

    public string
        SolvenixLogoLink;

    void OnEnable()
    {
        // The restore button is hidden on each enable, whatever its state in the scene.
        RestorePurchasesButton.Deactivate();
    }

    public void Init()
    {
        // The toggles mean off, so an enabled layer leaves its toggle unchecked.
        SoundOffToggle.isOn = !PlayerDataManager.playerData.AudioLayerToggle[LaserSharpAudioController.EAudioLayer.Sound];
        MusicOffToggle.isOn = !PlayerDataManager.playerData.AudioLayerToggle[LaserSharpAudioController.EAudioLayer.Music];
        VibrationOffToggle.isOn = !PlayerDataManager.playerData.IsVibrationOn;

        // The details text is filled only when the loaded config enables it; otherwise
        // GraphicQuality keeps its current text.
        if (GameLoader.CurrentGameConfig.DisplayDeviceDetails)
        {
            GraphicDetails();
        }
    }

    void GraphicDetails()
    {
        // Builds a single line with " :: " between fields, for example "ProcessorCount : 8 :: ".
        var graphicsDetail = new StringBuilder();
        graphicsDetail.Append("GFXConfig Loaded [ VL(0) / L(1) / M(2) / H(3) ] : " + GameLoader.CurrentConfigIndex + " :: ");
        graphicsDetail.Append("Graphics.activeTier : " + Graphics.activeTier + " :: ");
        graphicsDetail.Append("GfxMemSize : " + SystemInfo.graphicsMemorySize + " :: ");
        graphicsDetail.Append("ProcessorType : " + SystemInfo.processorType + " :: ");
        graphicsDetail.Append("GfxShaderLevel : " + SystemInfo.graphicsShaderLevel + " :: ");
        graphicsDetail.Append("ProcessorCount : " + SystemInfo.processorCount + " :: ");
        graphicsDetail.Append("ProcessorFreq : " + SystemInfo.processorFrequency + " :: ");
        graphicsDetail.Append("ProcessorName : " + SystemInfo.processorType + " :: ");
        graphicsDetail.Append("SystemMemSize : " + SystemInfo.systemMemorySize + " :: ");
        graphicsDetail.Append("SupportsImgEffct? : " + SystemInfo.supportsImageEffects + " :: ");
        graphicsDetail.Append("SupportsGpuInstancing? : " + SystemInfo.supportsInstancing + " :: ");
        graphicsDetail.Append("GfxDeviceType : " + SystemInfo.graphicsDeviceType + "  ");
        graphicsDetail.Append("QualitySettings.GetQualityLevel() : " + QualitySettings.GetQualityLevel() + " :: ");
        graphicsDetail.Append("DeviceModel : " + SystemInfo.deviceModel);

        GraphicQuality.SetText(graphicsDetail.ToString());
    }

    public void OnToggleSound(bool isOn)
    {
        // isOn equals the stored enabled flag only when the toggle contradicts the saved state,
        // that is, on a real change. With sound enabled and the off toggle checked, true == true,
        // so the change is tracked with the new enabled value false. A call that matches the saved
        // state, such as one raised while Init sets the toggles, is not tracked but is still
        // saved.
        if (isOn == PlayerDataManager.playerData.AudioLayerToggle[LaserSharpAudioController.EAudioLayer.Sound])
        {
            GenericSingleton<AnalyticsManager>.Instance.TrackMenuSetting("Sound", !isOn);
        }

        MMVibrationManager.Haptic(HapticTypes.Selection);

        PlayerDataManager.playerData.AudioLayerToggle[LaserSharpAudioController.EAudioLayer.Sound] = !isOn;
        PlayerDataManager.SavePlayerData();
        // The audio controller rereads the settings only after they are stored and saved.
        GenericSingleton<MainLoop>.Instance.AudioController.UpdateAudioSettings();
    }

    public void OnToggleMusic(bool isOn)
    {
        if (isOn == PlayerDataManager.playerData.AudioLayerToggle[LaserSharpAudioController.EAudioLayer.Music])
        {
            GenericSingleton<AnalyticsManager>.Instance.TrackMenuSetting("Music", !isOn);
        }

        MMVibrationManager.Haptic(HapticTypes.Selection);
        PlayerDataManager.playerData.AudioLayerToggle[LaserSharpAudioController.EAudioLayer.Music] = !isOn;

        PlayerDataManager.SavePlayerData();
        GenericSingleton<MainLoop>.Instance.AudioController.UpdateAudioSettings();
    }

    public void OnToggleVibration(bool isOn)
    {
        if (isOn == PlayerDataManager.playerData.IsVibrationOn)
        {
            GenericSingleton<AnalyticsManager>.Instance.TrackMenuSetting("Vibrations", !isOn);
        }

        MMVibrationManager.Haptic(HapticTypes.Selection);
        // A single assignment gives both the vibration manager and the saved flag the inverted
        // toggle value.
        MMVibrationManager.IsVibrationEnabled = PlayerDataManager.playerData.IsVibrationOn = !isOn;

        PlayerDataManager.SavePlayerData();
    }

    public void OnClickRateUs()
    {
        MMVibrationManager.Haptic(HapticTypes.Selection);

        // The store page URL is built from the app identifier and opened only if the player
        // answers yes.
        var appurl = string.Format("market://details?id={0}", Application.identifier);
        var rateUs = new MNPopup(LocalizedText.GetLocalizedText("Do you like Slashrun?"), string.Empty);
        // Answering no opens a second popup; its yes opens a mail draft with a localized subject
        // and body, and its no just closes.
        rateUs.AddAction(LocalizedText.GetLocalizedText("No"), () =>
        {
            var popup = new MNPopup(LocalizedText.GetLocalizedText("Do you want to tell us why?"), string.Empty);
            popup.AddAction(LocalizedText.GetLocalizedText("No"), null);
            popup.AddAction(LocalizedText.GetLocalizedText("Yes"), () =>
            {
                UM_ShareUtility.SendMail(LocalizedText.GetLocalizedText("My feedback on Slashrun"),
                    LocalizedText.GetLocalizedText("I think Slashrun is..."), "contact@gamestudio.example");
            });
            popup.Show();
        });
        rateUs.AddAction(LocalizedText.GetLocalizedText("Yes"), () => { Application.OpenURL(appurl); });
        rateUs.Show();
    }

    public void OnClickLikeUs()
    {
        MMVibrationManager.Haptic(HapticTypes.Selection);
        Application.OpenURL(LikeUsLink);
    }

    public void OnClickRestore()
    {
        MMVibrationManager.Haptic(HapticTypes.Selection);
        // The success and failure callbacks are empty, so nothing in this panel reacts to the
        // result.
        GenericSingleton<LaserSharpPurchaseManager>.Instance.RestorePurchases(() => { }, () => { });
    }

    public void OnClickSolvenixLogo()
    {
        MMVibrationManager.Haptic(HapticTypes.Selection);
        Application.OpenURL(SolvenixLogoLink);
    }

    public void OnClickReplayTutorial()
    {
        // The counter is set before the back button closes the options and the run starts, so the
        // value is already in place when the game begins.
        MainLoop.GestureUICounter = GameLoader.CurrentGameConfig.GestureUIFrequency;
        BackButton.onClick.Invoke();
        MainMenu.StartGame();
    }
}
