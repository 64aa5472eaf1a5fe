using System.Globalization;
using System.Linq;
using DG.Tweening;
using FennoTor.SwipeController;
using NobleMuffins.TurboSlicer.Examples.TouchSlicer;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;
using static Kit;

/// <summary>
/// The game's single scene, as its Inspector would hold it: the boot objects, the managers, the runner
/// with its cameras, the UI canvas with every screen, and their wiring.
/// </summary>
public class MainScene
{
    public MainLoop Loop;
    public GameObject Player;
    public CustomizationUI Shop;
    public OptionsUI Options;
    public ContinueUI Continue;
    public GameOverUI GameOver;
    public LaserSharpAudioController Audio;
    readonly Prefabs prefabs = new Prefabs();

    public MainScene()
    {
        Boot();
        Managers();
        Runner();
        Canvas();
        LoadingScreen();
    }

    GameConfig Config_(int tier)
    {
        var c = ScriptableObject.CreateInstance<GameConfig>();
        c.name = "GameConfig_" + tier;
        c.GestureUIFrequency = 1;
        c.carsEnabled = tier >= 2;
        c.frontCityEnabled = tier >= 2;
        return c;
    }

    UIPanel splash;

    void Boot()
    {
        splash = Panel<UIPanel>("Splash", null, false);
        Label("Logo", splash.transform, "A ROOFTOP RUNNER");
        Obj("GameLoader").Add<GameLoader>(g =>
        {
            g.Splash = splash;
            g.High = new AndroidGraphicsBucket { GraphicsMemorySize = 3000, SystemMemorySize = 6000, ProcessorCount = 8, ShaderLevel = 50 };
            g.Medium = new AndroidGraphicsBucket { GraphicsMemorySize = 1500, SystemMemorySize = 3000, ProcessorCount = 6, ShaderLevel = 45 };
            g.Low = new AndroidGraphicsBucket { GraphicsMemorySize = 512, SystemMemorySize = 1500, ProcessorCount = 4, ShaderLevel = 35 };
            for (int i = 0; i < 4; i++) g.GameConfigs.Add(Config_(i));
        });
        using (var names = new System.IO.StreamReader(typeof(PlayerData).Assembly.GetManifestResourceStream("RandomNames")))
            Resources.Register("RandomNames", new TextAsset { text = names.ReadToEnd() });
        Obj("PlayerDataManager").Add<PlayerDataManager>();
        Obj("SessionManager").Add<SessionManager>();
    }

    void Managers()
    {
        Obj("Config").Add<Config>(c =>
        {
            c.MainHit = prefabs.MainHit;
            c.EnemyOnDeathEffect = prefabs.EnemyDeath;
            c.ImpactVfx = prefabs.Impact;
            c.SlashVfx = prefabs.Slash;
            c.PlayerOnDeathVfx = prefabs.PlayerDeath;
            c.speedEffect = prefabs.Speed;
            c.RainVfx = prefabs.Rain;
            c.SnowVfx = prefabs.Snow;
            c.UnlockVfx = prefabs.Unlock;
            c.UnlockedVfx = prefabs.Unlocked;
            c.SwooshVfx = prefabs.Swoosh;
            c.MainCameraVerticalFog = prefabs.GameFog;
            c.MenuCameraVerticalFog = prefabs.MenuFog;
            c.MenuCameraPlexus = prefabs.Plexus;
            c.skyBoxes = new[] { Mat("NightSky"), Mat("DuskSky") };
            c.Prefabs = prefabs.Collection;
            c.hues = new[] { 79.1f, 140f, -40f, -120f };
            c.fogTints = new[] { Color.white, Color.cyan, Color.magenta, Color.white };
        });
        Obj("AnalyticsManager").Add<AnalyticsManager>();
        Obj("AdsManager").Add<AdsManager>(a =>
        {
            a.Set("_aPhoneRewardedVideoAdUnits", new[] { "rewarded-sdk", "rewarded-phone" });
            a.Set("_aPhoneInterstitialAdUnits", new[] { "interstitial-sdk", "interstitial-phone" });
            a.Set("_aPhoneBannerAdUnits", new[] { "banner-sdk", "banner-phone" });
        });
        Obj("LaserSharpPurchaseManager").Add<LaserSharpPurchaseManager>();
        Obj("LaserSharpAchievementManager").Add<LaserSharpAchievementManager>();
        Obj("VisualEffectManager").Add<VisualEffectManager>();
        GameObject pooler = Obj("ObjectPooler");
        pooler.Add<ObjectPooler>(o => o.FragmentPoolContainer = Obj("Pool", pooler.transform).transform);
        Obj("SwipeController").Add<SwipeController>();
        Obj("Slicer").Add<TargetSlicer>();

        GameObject audio = Obj("AudioController");
        Audio = audio.Add<LaserSharpAudioController>();
        foreach (string sound in new[] { "click", "nav_transition", "OnTextAppear", "slash", "Bonus", "SpeedArrow", "Music" })
        {
            GameObject source = Obj(sound, audio.transform);
            Audio.AudioEvents.Add(new LaserSharpAudioController.AudioEvent
            {
                Name = sound,
                Layer = sound == "Music" ? LaserSharpAudioController.EAudioLayer.Music : LaserSharpAudioController.EAudioLayer.Sound,
                Source = source.Add<AudioSource>(s => { s.clip = new AudioClip { name = sound }; s.loop = sound == "Music"; })
            });
            if (sound == "Music") Audio.LowPassFilter = source.Add<AudioLowPassFilter>(f => f.enabled = false);
        }

        GameObject segments_ = Obj("SegmentsManager");
        segments = segments_.Add<SegmentsManager>(s =>
        {
            s.prefab_CitySegment = prefabs.CitySegment;
            s.prefab_LevelSegment = prefabs.LevelSegment;
            s.prefab_Platform = prefabs.Collection.prefab_Platform;
            s.prefab_MenuSceneVFX = prefabs.MenuSceneVfx;
            s.prefab_WideFloor1 = WideFloor("WideFloor1", -200);
            s.prefab_WideFloor2 = WideFloor("WideFloor2", 800);
        });
        Object.FindObjectOfType<Config>().SegmentManager = segments;
    }

    SegmentsManager segments;

    WideFloor WideFloor(string name, float x)
    {
        GameObject floor = Obj(name, null, new Vector3(x, 0, 0));
        floor.layer = LayerMask.NameToLayer("Floor");
        floor.transform.localScale = new Vector3(100, 1, 60);
        floor.Look(new Vector3(10, 1, 10), new Vector3(5, -0.5f, 0), "Floor");
        floor.Box(new Vector3(10, 1, 10), new Vector3(5, -0.5f, 0));
        floor.Add<WideFloorEffects>(e => { e.WideFloorFog = prefabs.WideFloorFog; e.Plexus = prefabs.Plexus; });
        return floor.Add<WideFloor>();
    }

    Camera menuCamera, gameCamera;
    CameraManager cameraManager;
    PlayerManager playerManager;
    WeatherManager weather;
    GameObject cameraHolder;

    void Runner()
    {
        Player = Obj("ThirdPersonController", null, new Vector3(0, 100, 0));
        Player.tag = "Player";
        Player.layer = LayerMask.NameToLayer("Player");
        Player.Add<Rigidbody>(r => r.constraints = RigidbodyConstraints.FreezeRotation);
        Player.Add<CapsuleCollider>(c => { c.center = new Vector3(0, 0.9f, 0); c.height = 1.8f; c.radius = 0.3f; });
        Animator animator = Player.Clips("Grounded", ("Grounded", 0.8f, 0), ("Crouching", 1f, 0), ("Idle", 1f, 0));
        for (int i = 1; i <= 7; i++) animator.clips.Add(new Animator.AnimationClipInfo { state = "SlashAnimation_" + i, length = 0.5f, layer = 1 });
        Player.Add<ThirdPersonCharacter>();

        GameObject body = Obj("Body", Player.transform);
        var skin = body.Add<SkinnedMeshRenderer>(r =>
        {
            r.sharedMesh = Mesh.Box(new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.8f, 0.4f), "Runner");
            r.sharedMaterial = Mat("Skin_P1_L1");
        });
        GameObject sword = Obj("Sword", Player.transform, new Vector3(0.4f, 1f, 0)).Look(new Vector3(0.1f, 1.2f, 0.1f), new Vector3(0, 0.6f, 0), "Weapon_W_CG_1");
        GameObject trail = Obj("TrailHolder", body.transform);
        playerManager = Player.Add<PlayerManager>(p =>
        {
            p.playerMesh = body;
            p.playerSword = sword;
            p.TrailHolder = trail;
            p.SlashWave = prefabs.SlashWave;
            p.dieDuration = 1f;
        });

        menuCamera = Obj("MenuCamera", Player.transform, new Vector3(0.3f, 1.6f, 4.5f)).Add<Camera>();
        GameObject target = Obj("CameraTarget", Player.transform);
        target.transform.localRotation = Quaternion.Euler(0, -90, 0);
        GameObject holder = Obj("GameCameraHolder");
        GameObject cam = Obj("GameCamera", target.transform, new Vector3(12, 2.5f, -3));
        cam.transform.localRotation = Quaternion.Euler(8, -76, 0);
        cam.tag = "MainCamera";
        gameCamera = cam.Add<Camera>();
        cam.Add<Rigidbody>(r => r.isKinematic = true);
        cam.Add<SphereCollider>(c => { c.isTrigger = true; c.radius = 1f; });
        Animator camAnimator = cam.Clips("Idle", ("Idle", 1f, 0), ("DistrictCamAnim", 3f, 0));
        camAnimator.Event("DistrictCamAnim", 3f, "stopDistrictCamAnimIfNeeded");
        cameraManager = cam.Add<CameraManager>(m =>
        {
            m.Set("target", target.transform);
            m.toFollow = Player.transform;
            m.gameCameraHolder = holder;
        });
        PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
        profile.settings.Add(ScriptableObject.CreateInstance<ColorGrading>());
        cam.Add<EffectManager>(e => e.m_volume = cam.Add<PostProcessVolume>(v => v.profile = profile));
        cam.Add<killZCamera>();

        weather = Obj("Weather", Player.transform, new Vector3(0, 5, 3)).Add<WeatherManager>(w => w.PlayerCamera = cam.transform);
        cameraHolder = Obj("CameraHolder");

        Loop = Obj("MainLoop").Add<MainLoop>(m =>
        {
            m.PlayerMesh = skin;
            m.AudioController = Audio;
            m.wheatherManager = weather;
            m.player = Player.GetComponent<ThirdPersonCharacter>();
            m.playerManager = playerManager;
            m.menuCamera = menuCamera;
            m.gameCamera = gameCamera;
            m.cameraManager = cameraManager;
        });
        segments.playerObj = Player;
    }

    void Canvas()
    {
        GameObject canvas = UI("UICanvas", null, new Vector2(1920, 1080));
        canvas.Add<Canvas>();
        Loop.UICanvas = canvas;
        Transform root = canvas.transform;

        GameObject menu = UI("MenuPanel", root);
        GameObject game = UI("GamePanel", root);
        Loop.MenuPanel = menu;
        Loop.GamePanel = game;
        MainMenu(menu.transform);
        GameScreens(game.transform);

        UILoader loader = Panel<UILoader>("Loader", root, false);
        loader.Message = Label("Message", loader.transform);

        UIPanel shutter = Panel<UIPanel>("Shutter", root, true);
        shutter.FadeInTime = 0;
        Loop.ShutterPanel = shutter;
        Loop.shutterUp = Picture("ShutterUp", shutter.transform);
        Loop.shutterDown = Picture("ShutterDown", shutter.transform);
        Loop.fadeOverlay = Picture("FadeOverlay", shutter.transform);
        Loop.fadeOverlay.color = Color.black;
        splash.transform.SetParent(root, false);
    }

    void MainMenu(Transform menu)
    {
        MainMenuUI main = Panel<MainMenuUI>("MainMenu", menu, true);
        ((RectTransform)main.transform).sizeDelta = new Vector2(650, 1080);
        main.OnActivation.Wire(main, "OnPanelActivate");
        Label("Title", main.transform, "MAIN MENU");
        main.TapPanel = Panel<UIPanel>("TapPanel", main.transform, false);
        Label("Hint", main.TapPanel.transform, "TAP TO PLAY");
        main.OrbsCounter = Label("Orbs", main.transform);
        main.BestScoreIcon = Picture("BestScoreIcon", main.transform).gameObject;
        main.BestScore = Label("Score", UI("BestScore", main.transform).transform);

        Shop = Panel<CustomizationUI>("Customization", menu, false);
        Options = Panel<OptionsUI>("Options", menu, false);
        main.custUI = Shop;

        Button("Shop", main.transform, (main, "DeactivatePanel", null), (Shop, "ActivatePanel", null));
        main.ShopCounter = Picture("ShopBadge", main.transform).gameObject;
        Label("Count", main.ShopCounter.transform);
        Button("Options", main.transform, (main, "DeactivatePanel", null), (Options, "ActivatePanel", null));
        Button("Leaderboard", main.transform, (main, "OnClickLeaderboard", null));
        main.RemoveAdsIcon = Button("RemoveAds", main.transform, (main, "OnClickRemoveAds", null)).gameObject;

        DragController drag = Panel<DragController>("SpinArea", menu, true);
        drag.Target = Player;
        drag.Holder = cameraHolder;

        ShopScreen(Shop, main);
        OptionsScreen(Options, main);
    }

    void ShopScreen(CustomizationUI shop, MainMenuUI main)
    {
        shop.OnActivation.Wire(shop, "OnActivate");
        Label("Title", shop.transform, "SHOP");
        shop.CurrentOrbs = Label("Orbs", shop.transform);
        shop.PlayerSkins = prefabs.Skins;
        shop.Weapons = prefabs.Weapons;
        shop.Trails = prefabs.Trails;
        shop.PlayerSkinsThumbnails = prefabs.SkinThumbnails;
        shop.WeaponThumbnails = prefabs.WeaponThumbnails;
        shop.TrailThumbnails = prefabs.TrailThumbnails;
        shop.NotEnoughOrbsText = Label("NotEnoughOrbs", shop.transform, "NOT ENOUGH ORBS").gameObject;
        shop.NotEnoughOrbsText.SetActive(false);
        shop.UnlockEffectHolder = UI("UnlockEffects", shop.transform);

        string[] names = { "Skins", "Weapons", "Trails" };
        GameObject tabs = UI("Tabs", shop.transform);
        shop.CustomizationTabs = tabs.Add<ToggleGroup>();
        var panels = names.Select((n, i) => Panel<UIPanel>(n, shop.transform, i == 0, false)).ToList();
        for (int i = 0; i < 3; i++)
        {
            panels[i].gameObject.Add<ToggleGroup>();
            Toggle tab = Toggle(names[i] + "Tab", tabs.transform, isOn: i == 0);
            tab.group = shop.CustomizationTabs;
            for (int j = 0; j < 3; j++) tab.onValueChanged.Wire(panels[j], j == i ? "ActivatePanel" : "DeactivatePanel");
            tab.onValueChanged.Wire(shop, "SetCurrentTab", i);
        }
        shop.Panels = panels;
        shop.PlayerSkinContainer = panels[0].gameObject;
        shop.WeaponContainer = panels[1].gameObject;
        shop.TrailContainer = panels[2].gameObject;

        Transform perks = UI("Perks", shop.transform).transform;
        shop.SkinPerks = Perks("SkinPerks", perks, "JUMPS", "MAGNET");
        shop.WeaponPerks = Perks("WeaponPerks", perks, "ORBS PER SLASH");
        shop.TrailPerks = Perks("TrailPerks", perks, "BONUS TIME");

        GameObject templates = UI("Templates", shop.transform);
        templates.SetActive(false);
        GameObject unit = UI("Unit", templates.transform);
        unit.Add<Image>();
        Toggle toggle = unit.Add<Toggle>();
        CustomizationPrefabUnit u = unit.Add<CustomizationPrefabUnit>();
        toggle.onValueChanged.AddPersistentListener(u, "OnToggle", dynamic: true);
        u.ThumbnailImage = Picture("Thumbnail", unit.transform);
        u.UnlockedState = Label("Owned", unit.transform, "OWNED").gameObject;
        u.OkButton = Button("Ok", unit.transform, (shop, "OnClickOk", null)).gameObject;
        Button unlock = Button("Unlock", unit.transform);
        unlock.onClick.Wire(shop, "OnClickUnlock", unlock.gameObject);
        u.UnlockButton = unlock.gameObject;
        u.UnlockPriceText = Label("Price", unlock.transform);
        u.UnlockIcon = Picture("OrbIcon", unlock.transform);
        u.OkButton.SetActive(false);
        u.UnlockButton.SetActive(false);
        shop.SetPrefab = unit;

        Button("Previous", shop.transform, (shop, "PreviousPanel", null));
        Button("Next", shop.transform, (shop, "NextPanel", null));
        Button("Back", shop.transform, (shop, "OnClickOk", null), (shop, "DeactivatePanel", null), (main, "ActivatePanel", null));
    }

    static Transform Perks(string name, Transform parent, params string[] perks)
    {
        UIPanel panel = Panel<UIPanel>(name, parent, false);
        foreach (string perk in perks)
        {
            Transform p = UI(perk, panel.transform).transform;
            for (int level = 1; level <= 3; level++) Label("Level" + level, p, perk + " LEVEL " + level);
        }
        return panel.transform;
    }

    void OptionsScreen(OptionsUI options, MainMenuUI main)
    {
        options.OnActivation.Wire(options, "Init");
        options.MainMenu = main;
        options.LikeUsLink = "https://social.example/rooftop-runner";
        options.SolvenixLogoLink = "https://studio.example";
        Label("Title", options.transform, "OPTIONS");
        options.SoundOffToggle = Toggle("SoundOff", options.transform, options, "OnToggleSound");
        options.MusicOffToggle = Toggle("MusicOff", options.transform, options, "OnToggleMusic");
        options.VibrationOffToggle = Toggle("VibrationOff", options.transform, options, "OnToggleVibration");
        options.GraphicQuality = Label("GraphicQuality", options.transform);
        Button("RateUs", options.transform, (options, "OnClickRateUs", null));
        Button("LikeUs", options.transform, (options, "OnClickLikeUs", null));
        Button("Logo", options.transform, (options, "OnClickSolvenixLogo", null));
        Button("ReplayTutorial", options.transform, (options, "OnClickReplayTutorial", null));
        options.RestorePurchasesButton = Button("RestorePurchases", options.transform, (options, "OnClickRestore", null)).gameObject;
        options.BackButton = Button("Back", options.transform, (options, "DeactivatePanel", null), (main, "ActivatePanel", null));
    }

    void GameScreens(Transform game)
    {
        GameObject meter = UI("GameMeter", game);
        meter.Clips("GameMeter_anim_Open", ("GameMeter_anim_Open", 0.5f, 0), ("GameMeter_anim_Close", 0.5f, 0));
        Loop.gameMeter = meter;
        Loop.meterText = Label("Meters", meter.transform).gameObject;
        meter.SetActive(false);
        Loop.fpsUI = UI("FPS", game);
        Loop.fpsUI.Add<FPSDisplay>();

        RectTransform bar = (RectTransform)UI("DistrictBar", game).transform;
        bar.pivot = new Vector2(0.5f, 1f);
        Loop.DistrictProgressionMeter = bar;
        Loop.CurrentDistrict = Label("CurrentDistrict", bar);
        Loop.DistrictProgress = UI("Progress", bar).Add<Slider>();
        Loop.NextDistrict = Label("NextDistrict", bar);
        Loop.DistText = Label("DistrictBanner", game);
        Loop.DistText.gameObject.SetActive(false);

        OrbsMeter orbs = Panel<OrbsMeter>("OrbsMeter", game, false);
        orbs.OrbsText = Label("Orbs", orbs.transform);
        orbs.NotificationBar = (RectTransform)UI("Notification", orbs.transform).transform;
        orbs.NotificationBar.pivot = new Vector2(1, 0.5f);
        Label("Text", orbs.NotificationBar);
        Loop.OnOrbCollect.Wire(orbs, "OnOrbsUpdate");

        GameObject stylized = UI("StylizedText", game);
        stylized.Add<CanvasGroup>();
        stylized.Add<UIPanel>(p => p.isActiveOnStart = false);
        Loop.StylizedText = stylized.Add<StylizedTextUI>(s =>
        {
            s.TextAnimator = stylized.Clips("TextAppear", ("TextAppear", 1.5f, 0));
            s.Text = (RectTransform)Label("Text", stylized.transform).transform;
        });

        Gesture(game);
        EndScreens(game);
        Loop.OnSlash.Wire(playerManager, "playSlashAnim");
        Loop.OnUISlash.Wire(playerManager, "playSlashAnim");
        Loop.OnMenuClose.Wire(cameraManager, "startGameCamera");
        Loop.OnMenuOpen.Wire(cameraManager, "stopGameCamera");
    }

    void Gesture(Transform game)
    {
        GestureTutorialUI gesture = Panel<GestureTutorialUI>("GestureTutorial", game, false);
        gesture.GestureTutImage = Picture("Gesture", gesture.transform);
        for (int i = 0; i < 4; i++) gesture.GestureAnimFrames.Add(new Sprite { name = "GestureFrame" + i });
        gesture.TapAndHoldPanel = Panel<UIPanel>("TapAndHold", gesture.transform, false);
        UI("Hand", gesture.TapAndHoldPanel.transform).Add<Image>();
        UI("Ripple", gesture.TapAndHoldPanel.transform);
        gesture.SlashAndSwipePanel = Panel<UIPanel>("SwipeHint", gesture.transform, false);
        UI("Hand", gesture.SlashAndSwipePanel.transform).Add<Image>();
        gesture.TextToDisplayPanel = Panel<UIPanel>("Hint", gesture.transform, false);
        gesture.TextToDisplayPanel.gameObject.Add<Image>();
        Label("Text", gesture.TextToDisplayPanel.transform);
        gesture.SlashImage = Picture("SlashImage", gesture.transform);
        Loop.GestureUI = gesture;
    }

    void EndScreens(Transform game)
    {
        // The continue screen stays active when hidden, so its watch-ad part hears every ad load.
        UIPanel ends = Panel<UIPanel>("EndScreens", game, false, false);
        Continue = Panel<ContinueUI>("Continue", ends.transform, false, false);
        Continue.OnActivation.Wire(Continue, "OnPanelActivate");
        Continue.CurrentScore = Label("CurrentScore", Continue.transform);
        Continue.BestScore = Label("BestScore", Continue.transform);
        Continue.TimerCircle = (RectTransform)UI("TimerCircle", Continue.transform).transform;
        Continue.TimerCircle.gameObject.Add<CanvasGroup>();
        Continue.TimerImage = Picture("Ring", Continue.TimerCircle);
        Continue.TimerText = Label("Countdown", Continue.TimerCircle);
        GameObject watch = UI("WatchAd", Continue.transform);
        watch.Add<ActiveWhenAdsLoaded>(a => a.Set("type", AdsType.Reward));
        Button("Revive", watch.transform, (Continue, "OnClickRewardVideo", null));
        Button("Skip", Continue.transform, (Continue, "OnClickSkip", null));

        GameOver = Panel<GameOverUI>("GameOver", ends.transform, false);
        GameOverUI g = GameOver;
        g.OnActivation.Wire(g, "OnPanelActivate");
        Animator sequence = g.gameObject.Clips("Idle", ("Idle", 1f, 0), ("GameOverSequence", 2f, 0));
        sequence.Event("GameOverSequence", 0.1f, "TriggerSlideInAudio");
        sequence.clips[1].showTimes.Add(0.4f);
        sequence.clips[1].showChildren.Add("FlyingOrbs");
        sequence.Event("GameOverSequence", 0.5f, "SetScore");
        sequence.Event("GameOverSequence", 1.2f, "AddOrbsToBank");
        sequence.Event("GameOverSequence", 1.8f, "StartTimer");
        g.GameOverSequence = sequence;
        g.CurrentScore = Label("Score", g.transform);
        g.BestScore = Label("Best", g.transform);
        g.BestScoreCrown = Picture("Crown", g.transform).gameObject;
        g.TotalOrbs = Label("Bank", UI("BankOrbs", g.transform).transform);
        g.TotalOrbsCurrentRun = Label("RunOrbs", g.transform);
        g.CurrentOrbsDynamic = UI("FlyingOrbs", g.transform);
        g.CurrentOrbsDynamic.Add<CanvasGroup>();
        Label("Count", g.CurrentOrbsDynamic.transform);
        g.TimerIcon = (RectTransform)Picture("Timer", g.transform).transform;
        g.MenuUI = Object.FindObjectOfType<MainMenuUI>();
        g.WatchToDoubleIcon = (RectTransform)Button("WatchToDouble", g.transform, (g, "OnClickWatchToDouble", null)).transform;
        g.WatchToDoubleBGGlow = (RectTransform)Picture("Glow", g.WatchToDoubleIcon).transform;
        g.ShopCounter = Picture("ShopBadge", g.transform).gameObject;
        Label("Count", g.ShopCounter.transform);
        g.RemoveAdsButton = Button("RemoveAds", g.transform, (g, "OnClickRemoveAds", null)).gameObject;
        GameObject right = UI("RightPanel", g.transform);
        g.RightPanel = right.Add<CanvasGroup>(c => c.interactable = false);
        Button("Play", right.transform, (g, "OnClickPlayButton", null));
        Button("Back", right.transform, (g, "OnClickBack", null));
        Button("Shop", right.transform, (g.MenuUI, "OpenCustomizationUIOnStart", null), (g, "OnClickBack", null));

        Loop.OnContinue.Wire(ends, "ActivatePanel").Wire(Continue, "ActivatePanel");
        Loop.OnGameOver.Wire(ends, "ActivatePanel").Wire(Continue, "DeactivatePanel").Wire(g, "ActivatePanel");
        AdsManager ads = Object.FindObjectOfType<AdsManager>();
        ads.Get<UnityEngine.Events.UnityEvent>("eRewardedVideoReceivedRewardReviveEvent").Wire(Continue, "OnRewardVideoOver");
        ads.Get<UnityEngine.Events.UnityEvent>("eRewardedVideoReceivedRewardOrbEvent").Wire(g, "OnAdOver");
        ads.Get<UnityEngine.Events.UnityEvent>("eRewardedInterstialFinishEvent").Wire(Continue, "OnInterstitialVideoOver");
    }

    void LoadingScreen()
    {
        Obj("LoadingScreenManager").Add<LoadingScreenManager>(l => l.SplashScreen = splash);
    }

    /// <summary>The runner, its speed and state, the run's figures and the enemies ahead where they show on screen.</summary>
    public string WorldLine()
    {
        var p = Player.transform.position;
        var rb = Player.GetComponent<Rigidbody>();
        var tpc = Player.GetComponent<ThirdPersonCharacter>();
        var c = CultureInfo.InvariantCulture;
        string line = string.Format(c, "[World] runner at ({0:0.0}, {1:0.0}, {2:0.0}) facing {8:0}° speed {3:0.0} m/s{4} | distance {5} m | orbs {6} | district {7}",
            p.x, p.y, p.z, rb.velocity.magnitude, tpc.m_IsGrounded ? " grounded" : " in the air",
            Loop.IsMainMenu ? 0 : Loop.calculateMeters(), Loop.FragmentsCollectedDuringRun, DistrictManager.displayedCurrentDistrict(), Player.transform.eulerAngles.y);
        RainEffect rain = Object.FindObjectOfType<RainEffect>();
        if (rain) line += rain.heavyRain ? " | heavy rain" : " | rain";
        if (weather.GetComponentsInChildren<ParticleSystem>().Any(ps => ps.name.StartsWith("Snow"))) line += " | snow";
        if (Loop.IsMainMenu || !Loop.gameCamera.isActiveAndEnabled) return line;
        foreach (Enemy e in Object.FindObjectsOfType<Enemy>().Where(e => !e.isDebris).OrderBy(e => (e.transform.position - p).magnitude))
        {
            Vector3 ahead = e.transform.position - p;
            Vector3 s = Loop.gameCamera.WorldToScreenPoint(e.transform.position + Vector3.up);
            if (ahead.magnitude > 60 || s.z <= 0 || s.x < 0 || s.x > Screen.width || s.y < 0 || s.y > Screen.height) continue;
            line += string.Format(c, " | enemy {0} {1:0} m away at screen ({2:0}, {3:0})", e.name, ahead.magnitude, s.x, s.y);
        }
        return line;
    }
}
