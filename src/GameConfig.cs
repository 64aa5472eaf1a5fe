/*
 * An asset of tuning switches for debugging, performance, level, player, weather, splash screen
 * and culling. Its fields are plain data read elsewhere. Initialize applies the frame-rate,
 * resolution-scaling and logging settings to the engine.
 */
using UnityEngine;

public class GameConfig : ScriptableObject {

    [Header("Player Locking")]
    public bool lockPlayerZ = false;
    public float playerFixedZ;

    public bool carsEnabled = false; //default disabled in testvisuel
    public bool fpsEnabled = false;

    [Header("Debugging")]
    public bool InfiniteOrbs = false;
    public bool TestGameOver = false;
    public bool DisplayDeviceDetails = false;
    public bool TutorialAtEveryLaunch = false;
    public bool ForceNoTutorial = false;
    public bool GodMode = false;

    [Header("Performance")]
    public bool allParticuleSystemDisabled = false;
    public bool whenInGameAllUIDisabled = false;
    public DownScalingType resolutionDownScaling = DownScalingType.None;
    public bool SpriteOnlyFragments = false;
    public bool MergeMeshCity = false;
    public bool MergeMeshRoofTop = false;
    public bool forceCullDistances = false;

    [Header("Level")]
    public float levelSpawnDistances = 150f; //How close to player camera the first line must be spawned, in meters.
    public int AdditionalFloors = 0; // Number of floors to add above the player

    [Header("Player parameters")]
    public float playerSpeed = 15f;
    public float playerMaxSpeedRatio = 80f; //Between 0f to 100f.
    public float playerSpeedupSpeed = 0.4f;
    public float playerDebrisCollisionForce = 120f;

    [Header("Meteo Conditions")]
    public float rainDensity = 0.5f;
    public float heavyRainDensity = 0.6f;
    public float snowDensity = 0.4f;

    [Header("Enable / Disable Elements")]
    public bool cityEnabled = true;
    public bool frontCityEnabled = true;
    public bool enemiesEnabled = true;
    public bool starsEnabled = true;
    public bool obstaclesEnabled = true;
    public bool bonusEnabled = true;
    public bool rainEnabled = true;
    public bool fogEnabled = true;
    public bool rooftopsEnabled = true;

    [Header("Splash Screen")]
    public bool EnableMainSceneLoading = true;
    public bool SplashScreenFadeOutOnly = true;

    public int GestureUIFrequency = 2;

    public int ApplicationFrameRate = 30;

    public bool DisableLogs = true;

    [Header("Performance - Distance culling")]
    public float CameraDrawDistance = 900;
    public int levelCullDistance = 150;
    public int cityPanelsCullDistance = 150;
    public int rooftopsCullDistance = 150;

    public void Initialize()
    {
        // vSync is turned off so that Application.targetFrameRate takes effect; a value below 24
        // leaves the engine's target unchanged.
        QualitySettings.vSyncCount = 0;
        if (ApplicationFrameRate >= 24) Application.targetFrameRate = ApplicationFrameRate;
        Debug.Log("Target Frame Rate set to " + Application.targetFrameRate);

        // The factor is 1 plus half the enum ordinal, so the enum order must stay as declared.
        // None gives 1 and no change, ByOneAndAHalf gives 1.5 (e.g. 1920x1080 becomes 1280x720),
        // and ByTwo gives 2.
        float scalingFactor = 1 + (int)resolutionDownScaling / 2f;
        if (scalingFactor > 1)
        {
            var scaledWidth = Mathf.FloorToInt(Screen.width / scalingFactor);
            var scaledHeight = Mathf.FloorToInt(Screen.height / scalingFactor);
            Debug.Log("Perf: Resolution change to " + scaledWidth + "x" + scaledHeight);
            Screen.SetResolution(scaledWidth, scaledHeight, true);
        }

        // This is applied last, so the log lines above still print even when DisableLogs is true.
        Debug.unityLogger.logEnabled = !DisableLogs;
    }

    /// <summary>
    /// Ordinals 0 to 6 map to scaling factors 1 to 4 in half steps.
    /// </summary>
    public enum DownScalingType
    {
        None,
        ByOneAndAHalf,
        ByTwo,
        ByTwoAndAHalf,
        ByThree,
        ByThreeAndAHalf,
        ByFour
    }
}
