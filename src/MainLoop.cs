/*
 * Runs the core loop of an endless runner. It switches between a menu scene and a running game,
 * and drives the player each physics step by writing run speed into virtual input axes and adding
 * extra gravity. Tutorials, death, revive, restart and the return to the menu are sequenced
 * through coroutines and DOTween sequences. Start caches the initial camera, player and speed
 * values, then initGame opens the menu; startGame jumps, closes the shutter and calls
 * startGameNow, which builds levels and runs initGameLoop. FixedUpdate reads taps, accelerates the
 * run, detects landings and updates the distance, with runHorizontal and runDirection deciding
 * whether X or Z is driven. GameOver leads to a revive through respawnAfterContinue or to the game
 * over event, and the flags for unstuck help, slow motion, taps and grounding are reset along each
 * of these paths.
 */
using System;
using CnControls;
using FennoTor.SwipeController;
using MoreMountains.NiceVibrations;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine.UI;
using DG.Tweening;
using SA.Common.Pattern;
using UnityStandardAssets.Characters.ThirdPerson;
using System.Collections;
using Firebase.Analytics;
using System.Linq;
using Newtonsoft.Json.Linq;

public class MainLoop : GenericSingleton<MainLoop>
{

    [Header("Floats")]
    public float menu_CameraHeigh = 0.42f;
    /// <summary>
    /// Extra wait after the death animation before gameOverRoutine chooses between a revive offer,
    /// an ad and game over.
    /// </summary>
    public float delayAfterDying = 3f;
    [Range(0f,1f)]
    public float SlowMotionSlider = 0.4f;
    public float TutorialDisplayDelay = 3f;

    [Header("Jump Factors")]
    public float jumptAccelerationOnPress = 9f;
    /// <summary>
    /// Scales the extra gravity added each physics step while falling, so a fall is faster than the
    /// rise.
    /// </summary>
    public float fallJumpMultiplier = 1.4f;
    /// <summary>
    /// Scales the extra gravity added while rising with no tap held, which turns a short tap into a
    /// lower jump.
    /// </summary>
    public float lowJumpMultiplier = 1.2f;
    /// <summary>
    /// Animator speed from before the last setPlayerAnimatorSpeed call; endOfUnSlowmoForAMoment
    /// restores it, but never below 1.
    /// </summary>
    float previousPlayerAnimatorSpeed = 1f;
    /// <summary>
    /// Magnet factor recorded by startMagnet. It starts at -1, so stopMagnet deactivates rather
    /// than restores until a factor between 0 and 1 has been recorded.
    /// </summary>
    private float lastMagnetFactor = -1;

    [Header("Other References")]
    public SkinnedMeshRenderer PlayerMesh;
    public LaserSharpAudioController AudioController;
    public WeatherManager wheatherManager;
    public ThirdPersonCharacter player;
    public UIPanel ShutterPanel;
    public GestureTutorialUI GestureUI;
    public PlayerManager playerManager;

    public StylizedTextUI StylizedText;
    public SpeedEffect speedEffect;

    [Header("Events")]
    public UnityEvent OnContinue;
    public UnityEvent OnGameOver;

    public UnityEvent OnMenuOpen;
    public UnityEvent OnMenuClose;

    public UnityEvent OnShutterOpen;
    public UnityEvent OnShutterClose;

    public UnityEvent OnPlayerJump;
    public UnityEvent OnPlayerLand;
    public UnityEvent OnItemUnlock;
    public UnityEvent OnOrbCollect;

    public UnityEvent OnSlash;
    public UnityEvent OnSlashWaveSlash;
    public UnityEvent OnEnemySlash;

    public UnityEvent OnTimerTick;
    public UnityEvent OnTimerOver;
    public UnityEvent OnMeterIncrement;
    public UnityEvent OnMeterIncrementStop;

    public UnityEvent OnPlayerDie;

    public UnityEvent OnNewDistrict;

    public UnityEvent OnRainStart;
    public UnityEvent OnRainStop;

    public UnityEvent OnReplayButtonActive;

    public UnityEvent OnOrbsCounterStart;
    public UnityEvent OnOrbsCounterStop;

    public UnityEvent OnUISlash;

    [Header("Cameras")]
    public Camera menuCamera;
    public Camera gameCamera;
    public CameraManager cameraManager;

    [Header("Images")]
    public Image fadeOverlay;
    public Image shutterUp;
    public Image shutterDown;

    [Header("Text")]
    public Text DistText;

    [Header("Gameobjects")]
    public GameObject gameMeter;
    public GameObject meterText;
    public GameObject fpsUI;
    public GameObject MenuPanel;
    public GameObject GamePanel;
    public GameObject UICanvas;

    [Header("Booleans")]
    public bool IsMainMenu;
    public bool isHighScore;
    public bool IsPlayerRunning;

    [Header("Integers")]
    public int FragmentsCollectedDuringRun;

    private RainEffect rainEffect;
    private GameObject snowEffect;
    Rigidbody rb;
    Vector3 playerInitPos;
    Animator gameMeterAnimator;

    Transform menuCamera_transform;
    Transform player_transform;

    Text meterTextComponent;

    SegmentsManager segManager;

    private CrossPlatformInputManager.VirtualAxis vVirtualAxis, hVirtualAxis;

    /// <summary>
    /// Counts physics steps since the last landing event; a new landing only fires once this
    /// exceeds 10.
    /// </summary>
    int mPlayerWasGroundedLastFrame_CoolDown = 0;
    int tries = 0;

    float playerSpeed;
    float playerMaxSpeedRatio;
    float playerSpeedupSpeed;
    float Init_MoveSpeedMultiplier;
    float Init_AnimSpeedMultiplier;
    /// <summary>
    /// Z position where the current vertical stretch began; while on Z, calculateMeters adds the
    /// distance from it.
    /// </summary>
    float meters_posZRef;
    /// <summary>
    /// Z distance of all finished vertical stretches, added each time the run turns back to X.
    /// </summary>
    float meters_horizontalSum;
    /// <summary>
    /// X origin of the distance counter, one unit behind the spawn, so the count reads 1 at the
    /// start.
    /// </summary>
    float meterTextFirstMeter;
    /// <summary>
    /// Sign of travel along Z during vertical stretches, as passed to changeRunDirection; it is
    /// reset to 1 at each run start and revive.
    /// </summary>
    float runDirection;

    bool mPlayerWasGroundedLastFrame;
    bool withSnow;
    /// <summary>
    /// Set by playerJustHitABuilding and passed to the camera each step; cleared only when a run
    /// starts, a revive happens or the menu returns.
    /// </summary>
    public bool justHitBuilding = false;

    /// <summary>
    /// isTappedNow remembers whether a tap was held on the last step, so that a held tap jumps only
    /// once; runHorizontal chooses X (true) or Z (false) as the run axis.
    /// </summary>
    bool isTappedNow = false, runHorizontal = false;
    /// <summary>
    /// Makes the new high score text show only once per run.
    /// </summary>
    bool highScoreBeatenPrompt = false;

    /// <summary>
    /// Tutorial passes left. Start sets it from config when tutorials apply, and
    /// endOfAllTutorialsCallback decrements it. While it is above zero, deaths respawn in place and
    /// the meter stays hidden.
    /// </summary>
    public static int GestureUICounter;

    Vector3 Init_MenuCameraPos, Init_GameCameraPos;
    Quaternion Init_MenuCameraRot, Init_GameCameraRot;

    // Other
    float GravityY;

    /// <summary>
    /// Only taps with a screen X below this count as jump taps; initGameLoop sets it to half the
    /// screen width.
    /// </summary>
    float maxTapX;

    /// <summary>
    /// Tutorial jump stage; FixedUpdate shows the jump 2/3 prompt again for this stage when it is
    /// above 1 and the player falls fast.
    /// </summary>
    int tutorialJumps = 0;
    /// <summary>
    /// MaxNbOfJumps saved before a dashed tutorial sets it to 0; putBackNormalJump restores it.
    /// </summary>
    int priorMaxNbOfJumps;

    bool unstuckPlayerInProgress = false;
    /// <summary>
    /// While true, unstuckPlayer does nothing; startUnstuckSystemWithDelay clears it.
    /// </summary>
    bool unstuckPlayerBlocked;
    /// <summary>
    /// True from unSlowmoForAMoment until endOfUnSlowmoForAMoment, the span in which the rigidbody
    /// is kinematic and the camera frozen.
    /// </summary>
    bool unSlowmoForAMomentInProgress = false;
    /// <summary>
    /// True once a revive has been used in this run; the next death then goes straight to the game
    /// over path.
    /// </summary>
    public bool hasUsedContinue = false;

    [Header("District Progression")]
    public Text NextDistrict;
    public Text CurrentDistrict;
    public Slider DistrictProgress;

    public RectTransform DistrictProgressionMeter;

    /// <summary>
    /// Magnet instance created on first use under the player by startMagnet and reused afterwards.
    /// </summary>
    GameObject fragmentMagnet;

    public int TutoJumpCount = 0;
    public bool isCountingTutoJump = false;

    internal bool isInGame;

    private void Start()
    {
        UM_NotificationController.Instance.ScheduleLocalNotification("Slashrun", "Test", 86400);
        UM_NotificationController.Instance.CancelAllLocalNotifications();
        // Tutorials apply when they are not yet completed, when config forces them at every
        // launch, or when fewer than two enemies have ever been killed.
        if (!PlayerDataManager.playerData.isTutorialCompleted || GameLoader.CurrentGameConfig.TutorialAtEveryLaunch || PlayerDataManager.playerData.totalEnemiesKill < 2)
        {
            GestureUICounter = GameLoader.CurrentGameConfig.GestureUIFrequency;
            cameraManager.mInTutorials = true;
        }

        if (Utilities.IsGameServicesAvailable()&& !UM_GameServiceManager.Instance.IsConnected)
        {
            UM_GameServiceManager.Instance.Connect();
        }

        segManager = Config.Instance.SegmentManager;
        rb = player.GetComponent<Rigidbody>();
        // Cached once, so that the extra fall and low jump gravity in FixedUpdate follow the
        // project gravity.
        GravityY = Physics.gravity.y;

        // SpeedEffect
        GameObject speed = Instantiate(Config.Instance.speedEffect.gameObject, PlayerMesh.transform);
        speedEffect = speed.GetComponent<SpeedEffect>();


        // These virtual axes are registered with the input manager; FixedUpdate writes the run
        // speed into them instead of reading player input.
        vVirtualAxis = new CrossPlatformInputManager.VirtualAxis ("Vertical");
        hVirtualAxis = new CrossPlatformInputManager.VirtualAxis ("Horizontal");
        CrossPlatformInputManager.RegisterVirtualAxis (vVirtualAxis);
        CrossPlatformInputManager.RegisterVirtualAxis (hVirtualAxis);

        // Spawn point reused when a game starts and when the player returns to the menu.
        playerInitPos = player.transform.position;

        // Baselines restored later: resetPlayerForces resets the multipliers that the run raises,
        // and backToMenuButtonPressedCoRoutine resets the camera poses.
        Init_MoveSpeedMultiplier = player.m_MoveSpeedMultiplier;
        Init_AnimSpeedMultiplier = player.m_AnimSpeedMultiplier;
        Init_MenuCameraPos = menuCamera.transform.position;
        Init_GameCameraPos = gameCamera.transform.position;
        Init_MenuCameraRot = menuCamera.transform.rotation;
        Init_GameCameraRot = gameCamera.transform.rotation;

        gameMeterAnimator = gameMeter.GetComponent<Animator>();
        meterTextComponent = meterText.GetComponent<Text>();

        tutorialJumps = 0;

        gameCamera.depthTextureMode = DepthTextureMode.None;

        fragmentMagnet = null;
        if (GameLoader.CurrentGameConfig.fogEnabled)
        {
            Instantiate(Config.Instance.MenuCameraVerticalFog, menuCamera.gameObject.transform);
            Instantiate(Config.Instance.MainCameraVerticalFog, gameCamera.gameObject.transform);
        }
        if (!GameLoader.CurrentGameConfig.allParticuleSystemDisabled)
            Instantiate(Config.Instance.MenuCameraPlexus, menuCamera.gameObject.transform);

        // On a low memory notice, OnLowMemory forces a garbage collection.
        Application.lowMemory += OnLowMemory;

        // initGame must run after the fields above are cached, because startMenu, the meter and
        // the weather use them.
        initGame();
    }

    private void initGame()
    {
        // Example: a spawn X of 10 gives an origin of 9, so calculateMetersXOnly reads 1 at the
        // spawn.
        meterTextFirstMeter = playerInitPos.x - 1f;
        menuCamera_transform = menuCamera.transform;
        player_transform = player.transform;

        isTappedNow = false;
        FragmentsCollectedDuringRun = 0;

        // The player starts as grounded with the cooldown at zero, so the first physics steps
        // raise no landing event.
        mPlayerWasGroundedLastFrame = true;
        mPlayerWasGroundedLastFrame_CoolDown = 0;

        fpsUI.SetActive(GameLoader.CurrentGameConfig.fpsEnabled);
        
        startMenu();

        changeMeteoConditions();
    }

    /// <summary>
    /// Toggles the cameras, panels, weather and running flag together; true gives the game view,
    /// false the menu view.
    /// </summary>
    private void switchToGameOrMenu(bool game)
    {
        menuCamera.enabled = !game;
        gameCamera.enabled = game;

        menuCamera.gameObject.SetActive(!game);
        gameCamera.gameObject.SetActive(game);

        wheatherManager.switchToGameOrMenu(game);
        
        IsPlayerRunning = game;

        if (!game)
        {
            OnMenuOpen.Invoke();
        }
        else
        {
            OnMenuClose.Invoke();
        }

        MenuPanel.gameObject.SetActive(!game);
        GamePanel.gameObject.SetActive(game);

        // The meter is toggled here only after tutorials are over; during tutorials it stays as it
        // is.
        if (GestureUICounter == 0) gameMeter.gameObject.SetActive(game);

        // The speed effect restarts from zero on each switch and is shown only in game.
        speedEffect.resetPercent();
        speedEffect.gameObject.SetActive(game);
    }

    /// <summary>
    /// Plays a slow motion intro, starts the given tutorial at its midpoint, and at its end
    /// restores jumps if a dash was used. Jump types other than LongJump get a 2.5 second intro,
    /// split into two 1.25 second halves; the other types take 1 second, 0.5 per half.
    /// </summary>
    public void startTutorial(GestureTutorialUI.TutoType type, bool withDash = false)
    {
        // Marks the first revive as pending again; isFirstRun and respawnAfterContinue read this
        // flag.
        PlayerDataManager.playerData.isFirstRevive = true;
        tutorialJumps = 0;
        bool isJump = GestureUI.isJumpType(type) && type != GestureTutorialUI.TutoType.LongJump;
        float slowMotionAnim = isJump ? 2.5f : 1f;
        DOTween.timeScale = 1f;

		DOTween.Sequence()
			.AppendCallback(() => GestureUI.startSlowMoAnim(slowMotionAnim))
            .AppendInterval(slowMotionAnim/2)
			.AppendCallback(() =>
                {
                    DOTween.timeScale = 1f;
                    DOTween.defaultTimeScaleIndependent = true;
                    // With withDash the player is pushed down if airborne. For types other than
                    // LongJump, jumps are disabled until the final callback; for LongJump, a jump
                    // already started is reset.
                    if (withDash)
                    {
                        dashDownNow();
                        if (type != GestureTutorialUI.TutoType.LongJump)
                        {
                            priorMaxNbOfJumps = player.MaxNbOfJumps;
                            player.MaxNbOfJumps = 0;
                        }
                        else if (player.localJumpState > 0)
                        {
                            player.localJumpState = 0;
                        }
                    }
                        
                    if (type == GestureTutorialUI.TutoType.Jump1)
                    {
                        StylizedText.rewardTextEnabled = false;
                        GestureUI.initTutorialNeeded();
                        GestureUI.DoTutorial_Jump1();
                        // Starts the jump stage count; endOfJumpTutorialsCallback raises it for
                        // the later jump steps.
                        tutorialJumps = 1;
                    }
                    else if (type == GestureTutorialUI.TutoType.Jump2)
                    {
                        GestureUI.DoTutorial_Jump2And3(2);
                    }
                    else if (type == GestureTutorialUI.TutoType.Jump3)
                    {
                        GestureUI.DoTutorial_Jump2And3(3);
                    }
                    else if (type == GestureTutorialUI.TutoType.LongJump)
                    {
                        GestureUI.DoTutorial_LongJump();
                    }
                    else if (type == GestureTutorialUI.TutoType.Slash)
                    {
                        GestureUI.DoTutorial_Slash();
                    }
                    else if (type == GestureTutorialUI.TutoType.SlashLongDistance)
                    {
                        GestureUI.DoTutorial_SlashLongDistance();
                    }
                })
            .AppendInterval(slowMotionAnim/2)
			.AppendCallback(() =>
			{
                if (withDash) { putBackNormalJump(); }
            })
            .SetId("StartTutorial");
    }

    /// <summary>
    /// Restores jumps only while they are still 0, so a second call, or a call with no dashed
    /// tutorial, leaves MaxNbOfJumps unchanged.
    /// </summary>
    public void putBackNormalJump()
    {
        if (player.MaxNbOfJumps == 0)
        {
            player.MaxNbOfJumps = priorMaxNbOfJumps;
        }
    }

    public void startSlashTutorial()
    {
        if (!GestureUI.slashTutorialCanceled)
        {
            cameraManager.setInSlashTutorial(true);
            startTutorial(GestureTutorialUI.TutoType.Slash, true);
        }
    }

    public void startLongJumpTutorial()
    {
        startTutorial(GestureTutorialUI.TutoType.LongJump, true);
    }

    public void startSlashLongDistanceTutorial(Transform enemy)
    {
        if (!GestureUI.longSlashTutorialCanceled)
        {
            cameraManager.avoidSlashTutorialConflict();
            cameraManager.showMoreLevelNow(false);
            startTutorial(GestureTutorialUI.TutoType.SlashLongDistance, true);
        }
    }

    /// <summary>
    /// Receives any sliced object, but only tutorial enemies end the tutorial slow motion. After 1
    /// second, or at once for the long distance slash, endOfUnSlowmoForAMoment unfreezes the player
    /// and the camera.
    /// </summary>
    public void slicedThis(GameObject subject)
    {
        Enemy enemyScript = subject.GetComponent<Enemy>();
        if (enemyScript && enemyScript.isTutorialEnemy)
        {
			Time.timeScale = 1f;
			GestureUI.stopSlowmoIfNeeded();
            GestureUI.OnTutorialEnemySlash(enemyScript.TutorialType);
            float delay = 1;
            if (enemyScript.TutorialType == SlashTutorialType.LongDistance) delay = 0;
            DOTween.Sequence()
                   .AppendInterval(delay)
                   .AppendCallback(() => endOfUnSlowmoForAMoment());
        }
    }

    public void unSlowmoIfNecessary()
    {
        // Acts only when time is nearly stopped, below a scale of 0.1.
        if (Time.timeScale < 0.1f)
        {
            StartCoroutine(unSlowmoForAMoment());
        }
    }

    /// <summary>
    /// Pins the player by making the rigidbody kinematic and stopping its animator, freezes the
    /// camera, and runs time at half speed. The pause lasts until endOfUnSlowmoForAMoment is called
    /// from slicedThis, jumpNow or endOfUnSlowmoForAMomentIfNeeded.
    /// </summary>
    IEnumerator unSlowmoForAMoment()
    {
        unSlowmoForAMomentInProgress = true;
        rb.isKinematic = true;
        
        cameraManager.freezeCameraNow();
        GestureUI.stopSlowmoIfNeeded();
        setPlayerAnimatorSpeed(0f);
        Time.timeScale = 0.5f;

        yield return null;
    }

    private void endOfUnSlowmoForAMoment()
    {
        rb.isKinematic = false;
        // Since setPlayerAnimatorSpeed(0) saved the speed in use before the pause, this restores
        // that speed, raised to at least 1.
        setPlayerAnimatorSpeed(previousPlayerAnimatorSpeed > 1 ? previousPlayerAnimatorSpeed : 1);
        cameraManager.unFreezeCamera();
        unSlowmoForAMomentInProgress = false;
    }

    public void endOfUnSlowmoForAMomentIfNeeded()
    {
        if (unSlowmoForAMomentInProgress)
        {
            endOfUnSlowmoForAMoment();
        }
    }

    public void setPlayerAnimatorSpeed(float speed)
    {
        Animator playerAnimator = player.GetComponent<Animator>();
        if (playerAnimator)
        {
            previousPlayerAnimatorSpeed = playerAnimator.speed;
            playerAnimator.speed = speed;
            // A speed of 0 also disables the animator.
            playerAnimator.enabled = speed > 0;
        }
    }

    public void endOfJumpTutorialsCallback()
    {
        tutorialJumps++;
    }

    public void safelyCapVelocity(float maxVelocity)
    {
        StartCoroutine(safelyCapVelocityCoroutine(maxVelocity));
    }

    // Fix bump when jumping during a fall into a higher elevation dead end
    public IEnumerator safelyCapVelocityCoroutine(float maxVelocity)
    {
        // Checks on five frames in a row and clamps only X; for example, an X speed of 12 with a
        // cap of 8 becomes 8, while Y and Z are kept.
        for (int i = 0; i < 5; i++)
        {
            if (rb.velocity.x > maxVelocity)
            {
                Vector3 velocity = rb.velocity;
                velocity.x = maxVelocity;
                rb.velocity = velocity;
            }
            yield return null;
        }
    }

    public void endOfSlashTutorialsCallback()
    {
        cameraManager.setInSlashTutorial(false);
    }

    public void endOfLongJumpTutorialsCallback()
    {
        // Lifts the unstuck block at once instead of after the usual 3 seconds.
        StartCoroutine(startUnstuckSystemWithDelay(false));
    }

    /// <summary>
    /// Decrements the tutorial counter. If no tutorial remains, ShowProgressionBar is called two
    /// seconds later through Invoke, which looks the method up by its name string, so renaming the
    /// method stops this call.
    /// </summary>
    public void endOfAllTutorialsCallback()
    {
        StylizedText.TriggerText(LocalizedText.GetLocalizedText("EPIC JUMP!"));
        GestureUI.endOfAllTutorials();
        StartCoroutine(endOfAllTutorialsCallback_Coroutine());
        GestureUICounter--;
        cameraManager.mInTutorials = false;
        if(!tutorialIsInProgress())
        {
            Invoke("ShowProgressionBar",2);
        }
    }
	

	/// <summary>
	/// Spreads the analytics call, the tutorial flag, the reward text and the two ad requests over
	/// separate frames.
	/// </summary>
	public IEnumerator endOfAllTutorialsCallback_Coroutine()
	{
		GenericSingleton<AnalyticsManager>.Instance.TrackEndTutorial();
		yield return null;

        PlayerDataManager.playerData.isTutorialCompleted = true;
        MainLoop.Instance.StylizedText.rewardTextEnabled = true;

		yield return null;

		AdsManager.Instance.RequestInterstitial();
        yield return null;
        AdsManager.Instance.RequestReward();
	}

    /// <summary>
    /// Every tutorial check in this class rests on this counter being above zero.
    /// </summary>
    public bool tutorialIsInProgress()
    {
        return GestureUICounter > 0;
    }

    public void backToMenuButtonPressed()
    {
        StartCoroutine(backToMenuButtonPressedCoRoutine());
    }

    /// <summary>
    /// Closes the shutter and waits 0.8 seconds while the screen is covered, then resets the
    /// player, cameras, kill limit and world before opening the shutter again.
    /// </summary>
    public IEnumerator backToMenuButtonPressedCoRoutine()
	{

		StartCoroutine(shutterOpenAnim(false));
		yield return new WaitForSeconds(0.8f);
		
		IsMainMenu = true;
		runHorizontal = true;
        justHitBuilding = false;
        speedEffect.resetPercent();

		// Zeroed axes stop the player from being driven while the menu is rebuilt.
		hVirtualAxis.Update(0f);
		vVirtualAxis.Update(0f);

		resetPlayerForces();

		player.transform.position = playerInitPos;

		// Attaches the menu camera and the weather back to the player; startGameRoutine detaches
		// the camera before the start jump.
		menuCamera.transform.SetParent (player.transform);
        wheatherManager.gameObject.transform.SetParent (player.transform);

        menuCamera.transform.position = Init_MenuCameraPos;
		menuCamera.transform.rotation = Init_MenuCameraRot;
		
		gameCamera.transform.position = Init_GameCameraPos;
		gameCamera.transform.rotation = Init_GameCameraRot;
		
		Config.killX = Config.DefaultKillX;

        resetPlayerForces();
        updateFreezePositions();

        if(segManager)
        {
            segManager.resetFullWorld (true);
            cameraManager.targetMovedByScript ();
        }

        // initGame reopens the menu and rolls the weather again, once the world has been reset.
        initGame();

        StartCoroutine(shutterOpenAnim(true));
        yield return null;
	}

    public void startMenu()
    {
        IsMainMenu = true;
        switchToGameOrMenu (false);

        // Faces the player at a 180 degree Y angle for the menu scene.
        player.transform.rotation = Quaternion.Euler (player.transform.rotation.x, 180, player.transform.rotation.z);

        segManager.createMenuScene ();
        meteoConditionsIsInGame(false);
    }

    /// <summary>
    /// Runs behind the closed shutter: it switches to the game view, replaces the menu scene with
    /// the first levels at the spawn point, and opens the shutter one frame later.
    /// </summary>
    IEnumerator startGameNow()
    {
        switchToGameOrMenu(true);
        segManager.removeMenuScene();
        player.transform.position = playerInitPos;
        initGameLoop();
        segManager.buildFirstLevelsNow();
        yield return null;
        yield return StartCoroutine(shutterOpenAnim(true));
    }

    public void startGame()
    {
        wheatherManager.detatchFromPlayerBeforeJump();

        StartCoroutine(startGameRoutine());
    }

    /// <summary>
    /// Detaches the menu camera, makes a jump at 70% power out of the menu, closes the shutter,
    /// restores full jump power and then starts the game. Example: a jump power of 10 becomes 7 for
    /// this one jump.
    /// </summary>
    public IEnumerator startGameRoutine()
    {
        menuCamera.transform.parent = transform.parent;
        float power = player.m_JumpPower;
        player.m_JumpPower = power * 0.7f;
        jumpNow();
        // Releasing Jump right away makes the menu jump a single press.
        CrossPlatformInputManager.SetButtonUp("Jump");
        fadeOverlay.gameObject.SetActive(true);
        yield return StartCoroutine(shutterOpenAnim(false));
        player.m_JumpPower = power;
        yield return StartCoroutine(startGameNow());
    }

    /// <summary>
    /// Restores the speed values from config and the multipliers saved in Start, stops the death
    /// animation and zeroes all motion; it runs at each run start, revive and menu return.
    /// </summary>
    void resetPlayerForces()
    {
        playerSpeed = GameLoader.CurrentGameConfig.playerSpeed;
        playerMaxSpeedRatio = GameLoader.CurrentGameConfig.playerMaxSpeedRatio;
        playerSpeedupSpeed = GameLoader.CurrentGameConfig.playerSpeedupSpeed;
        player.m_MoveSpeedMultiplier = Init_MoveSpeedMultiplier;
        player.m_AnimSpeedMultiplier = Init_AnimSpeedMultiplier;
        playerManager.stopPlayDie();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    /// <summary>
    /// Resets per run state. restartAfterGameOverScreen calls it before the world is rebuilt, and
    /// startGameNow calls it before the first levels are built.
    /// </summary>
    void initGameLoop()
    {
        GenericSingleton<LaserSharpAchievementManager>.Instance.StartTimedAchievement();

        resetPlayerForces();

        if (GameLoader.CurrentGameConfig.lockPlayerZ) player.freezePositionZ = true;
        
        runHorizontal = true;
        justHitBuilding = false;

        runDirection = 1;
        Debriable.SliceCounter.Clear();

        DistrictManager.initialize();
        updateDistrictBar();
        speedEffect.resetPercent();

        updateFreezePositions();
        
        DistText.gameObject.SetActive(false);
        meteoConditionsIsInGame(true);

        meters_posZRef = 0;
        meters_horizontalSum = 0;
        tries = 0;
        FragmentsCollectedDuringRun = 0;
        hasUsedContinue = false;
        mPlayerWasGroundedLastFrame = true;
        mPlayerWasGroundedLastFrame_CoolDown = 0;
        isHighScore = false;
        // Only the left half of the screen counts as a jump tap.
        maxTapX = Screen.width / 2f;
        highScoreBeatenPrompt = false;
        // Unstuck help starts blocked; it is lifted 3 seconds in, but only when no tutorial runs
        // and isFirstRun is false.
        unstuckPlayerBlocked = true;
        unstuckPlayerInProgress = false;
        unSlowmoForAMomentInProgress = false;

        if (!tutorialIsInProgress() && !isFirstRun())
        {
            StartCoroutine(startUnstuckSystemWithDelay(true));
            AdsManager.Instance.RequestInterstitial();
            AdsManager.Instance.RequestReward();
        }

        GenericSingleton<AnalyticsManager>.Instance.StartRun();

        // With tutorials over, the meter fades in after a delay; during tutorials it stays hidden.
        if (GestureUICounter == 0) StartCoroutine(programMeterFadeIn());
        // A factor below 1 starts the magnet for this run.
        if (FragmentMagnet.MagnetForceFactor < 1f) startMagnet();
    }

    /// <summary>
    /// True only when a continue has been used in this run and the first revive flag is still set.
    /// </summary>
    bool isFirstRun()
    {
        return hasUsedContinue && PlayerDataManager.playerData.isFirstRevive;
    }

    /// <summary>
    /// Hides the meter for 3 seconds and then opens it with its animation. If no tutorial is
    /// running, the progression bar is shown 3 seconds after that.
    /// </summary>
    public IEnumerator programMeterFadeIn()
    {
        gameMeter.SetActive(false);
        yield return new WaitForSeconds(3.0f);

        gameMeter.SetActive(true);

        gameMeterAnimator.Play("GameMeter_anim_Open");
        
        if (!tutorialIsInProgress())
        {
            yield return new WaitForSeconds(3.0f);
            ShowProgressionBar();
        }
    }

    void LateUpdate()
    {
        if (IsMainMenu)
        {
            // In the menu the camera drifts along its local right axis at 0.075 units a second,
            // while turning each frame to look at a point above the player.
            menuCamera_transform.Translate(Vector3.right * Time.deltaTime * 0.075f);

            Vector3 camLookAtPosition = player_transform.position;
            camLookAtPosition.y += menu_CameraHeigh;
            menuCamera_transform.LookAt(camLookAtPosition);
        }
        if (Time.frameCount % 30 == 0) System.GC.Collect();
    }

    void FixedUpdate()
    {
        if (IsPlayerRunning)
        {
            // Velocity is read once here, so the checks below see the value from before this
            // step's added forces.
            Vector3 velocity = rb.velocity;

            // Tap input
            if (SwipeController.Instance.isTapPressWithMaxX(maxTapX))
            {
                // Jump fires only on the first step of a tap. Holding the tap adds upward
                // acceleration while rising, and letting go releases the Jump button once.
                if (!isTappedNow)
                {
                    jumpNow();
                    PlayerDataManager.playerData.JumpCounter++;

                    if (isCountingTutoJump)
                    {
                        TutoJumpCount++;
                    }

                    OnPlayerJump.Invoke();
                }
                isTappedNow = true;

                if (velocity.y > 0) // Only if going upwards
                    rb.AddForce(jumptAccelerationOnPress * Vector3.up, ForceMode.Acceleration);
            }
            else
            {
                if (isTappedNow)
                {
                    CrossPlatformInputManager.SetButtonUp("Jump");
                }
                isTappedNow = false;
            }

            // Fall
            if (velocity.y < 0)
            {
                // Example: with gravity at -9.81, a multiplier of 1.4 and a 0.02 step, the fall
                // speed grows by about 0.27 extra per step, on top of normal gravity.
                rb.velocity += Vector3.up * GravityY * fallJumpMultiplier * Time.fixedDeltaTime;

                // Clunky
                if (tutorialJumps > 1 && !player.m_IsGrounded && velocity.y < -1.8f)
                {
                    // In the later jump tutorial stages, a fast fall in the air shows the matching
                    // prompt again.
                    GestureUI.DoTutorial_Jump2And3(tutorialJumps);
                }
            }
            // Low Jump
            else if (velocity.y > 0 && !isTappedNow)
            {
                // When the tap is released early while rising, extra gravity scaled by
                // lowJumpMultiplier shortens the jump.
                rb.velocity += Vector3.up * GravityY * lowJumpMultiplier * Time.fixedDeltaTime;
            }

            // Each step the camera gets the grounded state, the run axis and the building hit
            // flag.
            cameraManager.updateInfoForThisFrame(player.m_IsGrounded, runHorizontal, justHitBuilding);

            // Direction of player
            if (hVirtualAxis != null && vVirtualAxis != null)
            {
                if (runHorizontal)
                {
					if (Time.timeScale >= 1f)// Clunky
					{
						// The axis carries speed times step length. This and the stuck check run
						// only at normal time, so slow motion moments neither push the player nor
						// start unstuck help.
						hVirtualAxis.Update(playerSpeed * Time.fixedDeltaTime);

						if (velocity.x <= 0.1f)
						{
							// An X speed at or below 0.1 while running on X starts the unstuck
							// check, which waits 3 frames before acting.
							StartCoroutine(unstuckPlayer(3));
						}
					}

                    vVirtualAxis.Update(0f);
                }
                else // Vertical
                {
                    hVirtualAxis.Update(0f);
                    vVirtualAxis.Update(playerSpeed * Time.fixedDeltaTime * runDirection);

                    // Stuck means not moving along runDirection on Z; for example, runDirection -1
                    // with a Z speed of -0.05 counts as stuck.
                    if ((runDirection >= 0 && velocity.z <= 0.1f) ||
                        (runDirection < 0 && velocity.z >= -0.1f))
                    {
                        StartCoroutine(unstuckPlayer(3, runDirection));
                    }
                }
            }


			// Acceleration runs at normal time only. Speed rises 3.75 a second up to 5000.5. The
			// move multiplier rises playerSpeedupSpeed × 0.15 a second, capped at 2.5 ×
			// playerMaxSpeedRatio. The anim multiplier rises playerSpeedupSpeed × 0.015 a second,
			// capped at 1.4 × playerMaxSpeedRatio. Example: a ratio of 1 caps the move multiplier
			// at 2.5.
			if (Time.timeScale >= 1f)// Clunky
			{
				// Acceleration
				playerSpeed = Mathf.Min(playerSpeed + (15f * 0.25f) * Time.fixedDeltaTime, 5000.5f);
				player.m_MoveSpeedMultiplier = Mathf.Min(player.m_MoveSpeedMultiplier + playerSpeedupSpeed * (1.5f / 10f) * Time.fixedDeltaTime, 2.5f * playerMaxSpeedRatio);
				player.m_AnimSpeedMultiplier = Mathf.Min(player.m_AnimSpeedMultiplier + playerSpeedupSpeed * (15f / 1000f) * Time.fixedDeltaTime, 1.4f * playerMaxSpeedRatio);
				speedEffect.increasePercent();
			}


            // OTHERS

            // Detect when the player is grounded, but only when the cooldown expired (otherwise, we might get multiple false positives)
            if (player.m_IsGrounded)
            {
                // A landing fires only on the step the player becomes grounded, and only when more
                // than 10 steps have passed since the last landing; the counter rises every step,
                // so quick bounces are ignored.
                if (!mPlayerWasGroundedLastFrame && mPlayerWasGroundedLastFrame_CoolDown > 10)
                {
                    OnPlayerLand.Invoke();
                    MMVibrationManager.Haptic(HapticTypes.MediumImpact);
                    mPlayerWasGroundedLastFrame_CoolDown = 0;
                }
                mPlayerWasGroundedLastFrame = true;
            }
            else
            {
                mPlayerWasGroundedLastFrame = false;
            }
            mPlayerWasGroundedLastFrame_CoolDown++;

            // Near standstill the speed effect is stopped.
            if (velocity.magnitude < 0.1f)
            {
                speedEffect.stopEffect();
            }

            int runDistance = calculateMeters();
            // A stored high score of 0 gives no prompt. Otherwise the prompt shows once per run,
            // one second after the distance passes the high score.
            if (PlayerDataManager.playerData.HighScore != 0 && runDistance > PlayerDataManager.playerData.HighScore && !highScoreBeatenPrompt)
            {
                highScoreBeatenPrompt = true;
                StylizedText.TriggerTextAfterDelay(LocalizedText.GetLocalizedText("NEW HIGH SCORE!"), 1f);
            }
            meterTextComponent.SetText(runDistance.ToString());
		}
	}

    // The player will do sometimes be stuck by Unity in a corner, so we run this check before each FixedUpdate
    public IEnumerator unstuckPlayer(int frameCount, float runDirection = 1)
    {
        // Acts only when unblocked and when no check is already running, so the repeated starts
        // from FixedUpdate collapse into one. After waiting frameCount frames, it checks velocity
        // again and, if the player is still stuck, adds a velocity change of 5 along the run axis.
        if (!unstuckPlayerBlocked && !unstuckPlayerInProgress)
        {
            unstuckPlayerInProgress = true;

            while (frameCount > 0)
            {
                frameCount--;
                yield return null;
            }

            bool stillStuck = false;
            Vector3 force = Vector3.zero;
            Vector3 velocity = rb.velocity;
            // The X case reads the runHorizontal field, while the Z case uses the runDirection
            // parameter, which defaults to 1.
            if (runHorizontal && velocity.x <= 0.1f)
            {
                stillStuck = true;
                force = Vector3.right * 5;
            }
            else if ((runDirection >= 0 && velocity.z <= 0.1f) || (runDirection < 0 && velocity.z >= -0.1f))
            {
                stillStuck = true;
                // Example: a runDirection of -1 gives a change of -5 on Z.
                force = Vector3.forward * 5 * runDirection;
            }

            if (stillStuck)
            {
                rb.AddForce(force, ForceMode.VelocityChange);
            }
            unstuckPlayerInProgress = false;
        }
    }

    /// <summary>
    /// Gives an impulse of 4.2 along the current run axis, signed by runDirection when running on
    /// Z; respawnAfterContinue uses it to push off after a revive.
    /// </summary>
    public void playerJustRunOnSpeedArrows()
    {
        Vector3 force = Vector3.zero;
        float velocity = 4.2f;

        if (runHorizontal)
        {
            force = Vector3.right * velocity;
        }
        else
        {
            force = Vector3.forward * velocity * runDirection;
        }

        rb.AddForce(force, ForceMode.Impulse);
    }

    /// <summary>
    /// With withDelay, unstuck help stays blocked for 3 seconds; without it, the block is lifted at
    /// once. In both cases the in progress flag is cleared.
    /// </summary>
    public IEnumerator startUnstuckSystemWithDelay(bool withDelay = true)
    {
        if (withDelay)
        {
            unstuckPlayerBlocked = true;
            yield return new WaitForSeconds(3);
        }
        unstuckPlayerBlocked = false;
        unstuckPlayerInProgress = false;
        yield return null;
    }

    public void playerJustHitABuilding()
    {
        justHitBuilding = true;
    }

    /// <summary>
    /// Distance is the X travelled from the origin, plus the Z of finished vertical stretches, plus
    /// the Z of the current vertical stretch. Example: origin 9, X at 59, a stored 20 and 5 on Z
    /// gives 50 + 20 + 5 = 75, truncated to an int.
    /// </summary>
    public int calculateMeters()
    {
        Vector3 position = player_transform.position;

        return (int) ((position.x - meterTextFirstMeter) + meters_horizontalSum + (runHorizontal ? 0 : Mathf.Abs(rb.position.z - meters_posZRef)));
    }

    /// <summary>
    /// Ignores Z travel; the district progress bar uses this value.
    /// </summary>
    public int calculateMetersXOnly()
    {
        return (int)(player_transform.position.x - meterTextFirstMeter);
    }

    /// <summary>
    /// A jump during the slow motion pause ends the pause first, so the rigidbody is no longer
    /// kinematic when Jump is pressed.
    /// </summary>
    public void jumpNow()
    {
        if(unSlowmoForAMomentInProgress)
        {
            endOfUnSlowmoForAMoment();
        }

        CrossPlatformInputManager.SetButtonDown("Jump");
        speedEffect.stopEffectTemporarily();
    }

    /// <summary>
    /// Acts only in the air. The impulse is 32 × jumptAccelerationOnPress downward, so 288 with the
    /// default of 9.
    /// </summary>
    public void dashDownNow()
    {
        if (!player.m_IsGrounded)
        {
            if(rb)
                rb.AddForce(jumptAccelerationOnPress * 32f * Vector3.down, ForceMode.Impulse);

            speedEffect.stopEffectTemporarily();
        }
    }

    public void GameOver(string deathType = "")
    {
        // During tutorials the player keeps running and no death event fires; gameOverRoutine then
        // respawns the player in place.
        if(!tutorialIsInProgress())
        {
            IsPlayerRunning = false;
            OnPlayerDie.Invoke();
        }

		GenericSingleton<AnalyticsManager>.Instance.deathType = deathType;
		GenericSingleton<AnalyticsManager>.Instance.CalculRunTime(hasUsedContinue);

		StartCoroutine(gameOverRoutine());
    }

    /// <summary>
    /// Waits two frames and closes the meter and the progression bar. It then respawns the player
    /// in tutorials, or plays the death and picks the outcome.
    /// </summary>
    public IEnumerator gameOverRoutine()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        gameMeterAnimator.Play("GameMeter_anim_Close");
        HideProgressionBar();
        if (tutorialIsInProgress())
        {
            respawnDuringTutorial();
            yield break;
        }

        // Player always dies here
        float dieDuration = playerManager.playDie();

        cameraManager.isDying();

        // The score, highest district and fragments are saved before the death wait.
        GameOverCalculation();
        yield return new WaitForSeconds(dieDuration + delayAfterDying);

        // Outcomes: after a used continue, game over with a possible interstitial; otherwise a
        // revive offer when a reward ad is ready (always in the editor, because || binds looser
        // than &&); otherwise an interstitial; otherwise game over with missed ad events.
        if (hasUsedContinue)
        {
            GenericSingleton<AnalyticsManager>.Instance.TrackRunOver();
            OnGameOver.SafeInvoke();

            if (AdsManager.Instance.adInterstitialIsReady && !PlayerDataManager.playerData.IsPremiumUser && !AdsManager.Instance.adInterstitialIsRequesting)
            {
                AdsManager.Instance.ShowInterstitial ();
            }
        }
        else if (AdsManager.Instance.adRewardIsReady &&
            !AdsManager.Instance.adRewardIsRequesting &&
            AdsManager.Instance.HasRewardAvailable() ||
            Application.isEditor)
        {
            OnContinue.SafeInvoke();
        }
        else if (AdsManager.Instance.adInterstitialIsReady && !PlayerDataManager.playerData.IsPremiumUser && !AdsManager.Instance.adInterstitialIsRequesting)
        {
            GenericSingleton<AnalyticsManager>.Instance.TrackRunOver();
            AdsManager.Instance.ShowInterstitial();
            if (GenericSingleton<AnalyticsManager>.Instance.isReady && !hasUsedContinue)
            {
                FirebaseAnalytics.LogEvent("Ad_missed", "Ad_type", "Revive");
            }
        }
        else
        {
            GenericSingleton<AnalyticsManager>.Instance.TrackRunOver();
            OnGameOver.SafeInvoke();
            if (!hasUsedContinue)
            {
                FirebaseAnalytics.LogEvent("Ad_missed", "Ad_type", "Revive");
            }
            if (!PlayerDataManager.playerData.IsPremiumUser)
            {
                FirebaseAnalytics.LogEvent("Ad_missed", "Ad_type", "Interstitial");
            }
        }
        yield return null;
    }

    /// <summary>
    /// Both ad callbacks respawn the player in the same way.
    /// </summary>
    public void rewardVideoRewardCallback()
    {
        StartCoroutine(respawnAfterContinue());
    }

    public void rewardVideoClosedCallback()
    {
        StartCoroutine(respawnAfterContinue());
    }

    /// <summary>
    /// Picks one of two messages at even odds, resets the tutorial UI and triggers, then respawns
    /// with inTutorial set.
    /// </summary>
    void respawnDuringTutorial()
    {
        StylizedText.TriggerText(LocalizedText.GetLocalizedText(UnityEngine.Random.Range(0f,1f) < 0.5f ? "ALMOST THERE!" : "TRY AGAIN!"));
        FirebaseAnalytics.LogEvent("Tutorial_jump_death");
        print("Revive Tuto");
        GestureUI.initTutorialNeeded();
        GestureUI.HideSwipePanel();
        GestureUI.HideTapAndHoldPanel();
        LevelSegment.reactivateAllTutorialTriggers();

        StartCoroutine(respawnAfterContinue(true));
    }

    /// <summary>
    /// Restores the run after a death: the segment manager moves the player, forces are reset, the
    /// run turns back to X, and unstuck help is blocked again, lifted after 3 seconds outside
    /// tutorials.
    /// </summary>
    IEnumerator respawnAfterContinue(bool inTutorial = false)
    {
        Debug.Log("RESPAWN after continue!");

        // The first revive clears isFirstRevive instead of requesting a new reward ad.
        if (!isFirstRun())
        {
            AdsManager.Instance.RequestReward();
        }
        else
        {
            PlayerDataManager.playerData.isFirstRevive = false;
        }

        // Run time restarts at the revive.
        GenericSingleton<AnalyticsManager>.Instance.startRunTime = DateTime.Now;
        playerManager.stopPlayDie();

        segManager.changePlayerPosition(!inTutorial);
        cameraManager.targetMovedByScript();

        hVirtualAxis.Update(0f);
        vVirtualAxis.Update(0f);

        resetPlayerForces();

        runDirection = 1f;
        // If the death happened on a Z stretch, changeRunDirection flips back to X and turns the
        // velocity; the next line then keeps runHorizontal true in both cases.
        if (!runHorizontal) changeRunDirection(runDirection);
        runHorizontal = true;

        updateFreezePositions();

        speedEffect.resetPercent();
        

        meteoConditionsIsInGame(true);

        justHitBuilding = false;

        unstuckPlayerBlocked = true;
        unstuckPlayerInProgress = false;

        if (!tutorialIsInProgress())
        {
            StartCoroutine(startUnstuckSystemWithDelay(true));
        }

        // Minimal delay for devices with high loading time
        if (!inTutorial)
            yield return new WaitForSeconds(0.25f);

        // Outside tutorials the game view returns after 0.25 seconds, with 5 seconds of
        // invincibility.
        if (!inTutorial)
        {
            switchToGameOrMenu(true);
            Bonus.startBonusNow(Bonus.BonusType.Invincibility, 5f);
        }

        if (FragmentMagnet.MagnetForceFactor < 1f) startMagnet();

        if (GestureUICounter == 0) StartCoroutine(programMeterFadeIn());

        // Pushes the player forward, because resetPlayerForces left the velocity at zero.
        playerJustRunOnSpeedArrows();
        yield return null;
    }

    /// <summary>
    /// Closes the shutter and waits 1.3 seconds. It then starts a new run, rebuilds the world,
    /// rolls the weather again, resets the color palette, fades the overlay out over 0.5 seconds
    /// and opens the shutter.
    /// </summary>
    public IEnumerator restartAfterGameOverScreen()
    {
        StartCoroutine(shutterOpenAnim(false));

        yield return new WaitForSeconds(1.3f);

        switchToGameOrMenu(true);
        initGameLoop();

        if (segManager)
        {
            segManager.resetFullWorld(false);
            cameraManager.targetMovedByScript();
        }

        changeMeteoConditions();
        meteoConditionsIsInGame(true);

        EffectManager effectManager = Camera.main.GetComponent<EffectManager>();
        effectManager.changeToInitialColorPaletteNow();

        yield return StartCoroutine(fadeTo(0, 0.5f));
        yield return StartCoroutine(shutterOpenAnim(true));
    }

    public void GameOverCalculation()
    {
        // seems to be calculated when a new highscore is reached so pass here, just before game ends
        int score = calculateMeters();

        // A new best is stored and submitted to the leaderboard; equal scores do not count.
        if (score > PlayerDataManager.playerData.HighScore)
        {
            PlayerDataManager.playerData.HighScore = score;
            isHighScore = true;
            UM_GameServiceManager.Instance.SubmitScore("SlashrunLeaderboard", score, 0L);
        }

        if(DistrictManager.displayedCurrentDistrict() > PlayerDataManager.playerData.HighestDistrict)
        {
            PlayerDataManager.playerData.HighestDistrict = DistrictManager.displayedCurrentDistrict();
        }

        // The run's fragments are added to the total before player data is saved.
        PlayerDataManager.playerData.TotalFragments += FragmentsCollectedDuringRun;
        PlayerDataManager.SavePlayerData();
		if(GenericSingleton<AnalyticsManager>.Instance.isReady)
        	FirebaseAnalytics.LogEvent ("Earn_currency","orbs", FragmentsCollectedDuringRun);
    }

    /// <summary>
    /// Opening scales both shutters to 0 over 1 second and fades the overlay to clear. Closing
    /// scales them to 1 over 0.5 seconds and fades the overlay to fully opaque. Callers can yield
    /// on this, as it waits out the move time.
    /// </summary>
    public IEnumerator shutterOpenAnim(bool open)
    {
        float shutterMoveTime = open ? 1f : 0.5f;

        StartCoroutine(fadeTo(open ? 0 : 1, shutterMoveTime));

        if (open)
        {
            shutterDown.transform.DOScaleY(0, shutterMoveTime).SetEase(Ease.Linear);
            // The panel is hidden only once the upper shutter has finished opening.
            shutterUp.transform.DOScaleY(0, shutterMoveTime).SetEase(Ease.Linear).OnComplete(() => ShutterPanel.DeactivatePanel());
            OnShutterOpen.Invoke();
            yield return new WaitForSeconds(shutterMoveTime);
        }
        else
        {
            ShutterPanel.ActivatePanel();
            shutterDown.transform.DOScaleY(1, shutterMoveTime).SetEase(Ease.Linear);
            shutterUp.transform.DOScaleY(1, shutterMoveTime).SetEase(Ease.Linear);
            OnShutterClose.Invoke();
            yield return new WaitForSeconds(shutterMoveTime);
        }
        yield return null;
    }

    /// <summary>
    /// Tweens only the alpha of the overlay, keeping its color, and returns after duration.
    /// </summary>
    public IEnumerator fadeTo(float toAlpha, float duration)
    {
        ShutterPanel.ActivatePanel();
        Color visibleColor = fadeOverlay.color;
        visibleColor.a = toAlpha;
        fadeOverlay.DOColor(visibleColor, duration);
        yield return new WaitForSeconds(duration);
    }

    /// <summary>
    /// Moves alpha by elapsed time over duration. The last step can push t past 1, which Color.Lerp
    /// clamps, so the text ends exactly at toAlpha.
    /// </summary>
    public IEnumerator textFadeTo(Text text, float fromAlpha, float toAlpha, float duration)
    {
        Color currentColor = text.color;
        currentColor.a = fromAlpha;
        Color visibleColor = text.color;
        visibleColor.a = toAlpha;

        float counter = 0f;
        while (counter < duration)
        {
            counter += Time.deltaTime;
            text.color = Color.Lerp(currentColor, visibleColor, counter / duration);
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Toggles between X and Z running and turns the current speed onto the new axis. Going to Z
    /// with an X speed of 6 and direction -1 gives a Z speed of -6 and records the start Z.
    /// Returning to X from old direction -1 with a Z speed of -6 and direction 1 gives an X speed
    /// of 6, and the stretch length is added to the distance sum.
    /// </summary>
    public void changeRunDirection(float direction)
    {
        float oldRunDirection = runDirection;
        runHorizontal = !runHorizontal;
        runDirection = direction;

        Vector3 velocity = rb.velocity;

        // The constraints are switched to the new axis before the new velocity is set.
        updateFreezePositions();

        if (!runHorizontal)
        {
            rb.velocity = new Vector3(velocity.z, velocity.y, Mathf.Abs(velocity.x) * direction);
            meters_posZRef = rb.position.z;
        }
        else
        {
            rb.velocity = new Vector3(Mathf.Abs(velocity.z) * direction * -oldRunDirection, velocity.y, velocity.x);
            meters_horizontalSum += Mathf.Abs(rb.position.z - meters_posZRef);
        }

        speedEffect.stopEffectTemporarily();
        
        cameraManager.playerJustTurn(direction);
    }

    void updateFreezePositions()
    {
        if (runHorizontal)
        {
            player.freezePositionZOnly();
        }
        else
        {
            player.freezePositionXOnly();
        }
    }

    /// <summary>
    /// Fires the district event, shows the banner and advances the district labels.
    /// </summary>
    public void startNewDistrict()
    {
        OnNewDistrict.Invoke();
        StartCoroutine(startDistrictRoutine());
        updateDistrictBar();
    }

    public void updateDistrictBar()
    {
        int currentDistrict = DistrictManager.displayedCurrentDistrict();
        CurrentDistrict.SetText(currentDistrict);
        NextDistrict.SetText(currentDistrict + 1);
    }

    /// <summary>
    /// After 1.5 seconds, fades the banner in over 2 seconds, then fades it out over 0.5 seconds
    /// and hides it.
    /// </summary>
    public IEnumerator startDistrictRoutine()
    {
        yield return new WaitForSeconds(1.5f);
        StartCoroutine(textFadeTo(DistText, 0, 1, 2));
        int district = DistrictManager.displayedCurrentDistrict();
        DistText.SetText(string.Format("{0} {1}", LocalizedText.GetLocalizedText("District").ToUpper(),district));
        DistText.gameObject.SetActive(true);

        yield return new WaitForSeconds(2);
        StartCoroutine(textFadeTo(DistText, 1, 0, 0.5f));
        yield return new WaitForSeconds(0.5f);
        DistText.gameObject.SetActive(false);
        yield return null;
    }

    public void changeMeteoConditions()
    {
        // Weather changes only when rain is enabled in config. Rain comes with chance rainDensity,
        // and heavy rain with chance heavyRainDensity within that; otherwise snow comes with
        // chance snowDensity. Example: rain 0.3 and snow 0.5 give rain 30%, snow 35% and clear
        // 35%.
        if (GameLoader.CurrentGameConfig.rainEnabled)
        {
            withSnow = false;
            if (UnityEngine.Random.Range(0f, 1f) < GameLoader.CurrentGameConfig.rainDensity)
            {
				if ( rainEffect == null)
				{
					// Effects are created once under the weather object and reused on later rolls.
					GameObject effectRain = Instantiate(Config.Instance.RainVfx, wheatherManager.gameObject.transform);
                    rainEffect = effectRain.GetComponent<RainEffect>();
				}

                rainEffect.setEnabled(true);

                if (UnityEngine.Random.Range(0f, 1f) < GameLoader.CurrentGameConfig.heavyRainDensity)
                {
                    rainEffect.setHeavyRain(true);
                }
                else
                {
                    rainEffect.setHeavyRain(false);
                }
            }
            else
            {
                if (rainEffect != null)
                {
                    rainEffect.setEnabled(false);
                }

                if (UnityEngine.Random.Range(0f, 1f) < GameLoader.CurrentGameConfig.snowDensity)
                {
                    withSnow = true;
                }
            }

            if (withSnow)
            {
                if (snowEffect == null)
                {
                    snowEffect = Instantiate(Config.Instance.SnowVfx, wheatherManager.gameObject.transform);
                }

                snowEffect.SetActive(withSnow);
                snowEffect.transform.localPosition = new Vector3(0, 0, 4);
            }
        }
    }

    /// <summary>
    /// Rain is told which view it is in, while snow is hidden in game, so it only shows in the
    /// menu.
    /// </summary>
    public void meteoConditionsIsInGame(bool inGame)
    {
        if (rainEffect != null)
        {
            rainEffect.setInGame(inGame);
        }

        // Hide snow in game
        if (inGame && withSnow && snowEffect != null)
        {
            snowEffect.SetActive(false);
        }
    }

    IEnumerator currentStopCurrentBonusCoroutine;
    /// <summary>
    /// A new call cancels the pending stop, so only the latest delay ends the bonus.
    /// </summary>
    public void programStopCurrentBonus(float delay)
    {
        if (currentStopCurrentBonusCoroutine != null)
        {
            StopCoroutine(currentStopCurrentBonusCoroutine);
        }

        currentStopCurrentBonusCoroutine = programStopCurrentBonusCoroutine(delay);
        StartCoroutine(currentStopCurrentBonusCoroutine);
    }

    IEnumerator programStopCurrentBonusCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        Bonus.stopBonusNow();
    }

    /// <summary>
    /// Creates the magnet under the player on first use, activates it, and records the current
    /// factor for stopMagnet.
    /// </summary>
    public void startMagnet()
    {
        if (!fragmentMagnet && player)
        {
            fragmentMagnet = Instantiate(Config.Instance.Prefabs.prefabFragmentMagnet, player_transform.position, player_transform.rotation, player_transform);
        }

        fragmentMagnet.Activate();
        lastMagnetFactor = FragmentMagnet.MagnetForceFactor;
    }

    /// <summary>
    /// Sets the shared static factor first, then applies it to the instance if that instance has
    /// the component.
    /// </summary>
    public void changeMagnet(float factor)
    {
        FragmentMagnet.MagnetForceFactor = factor;
        FragmentMagnet magnet = fragmentMagnet.GetComponent<FragmentMagnet>();

        if (magnet)
        {
            magnet.applyMagnetFactor();
        }
    }

    public void stopMagnet()
    {
        // A recorded factor strictly between 0 and 1 is put back; any other value turns the magnet
        // off.
        if (lastMagnetFactor > 0 && lastMagnetFactor < 1)
        {
            changeMagnet(lastMagnetFactor);
        }
        else
        {
            fragmentMagnet.Deactivate();
        }
    }

    private void OnLowMemory()
    {
        System.GC.Collect();

    }

    /// <summary>
    /// Kills the hide tween and any update loop, slides the panel in by its pivot, and sets the
    /// slider at once. The slider is then refreshed every 0.1 seconds by a 0.1 second tween, in an
    /// endless loop that HideProgressionBar kills by its id.
    /// </summary>
    public void ShowProgressionBar()
    {
        DOTween.Kill("HideProgressionPanel");
        DOTween.Kill("ProgressionUpdate");
        DistrictProgressionMeter.DOPivotY(0f, 0.2f).SetEase(Ease.Linear).SetId("ShowProgressionPanel");
        DistrictProgress.value = DistrictManager.getDistrictProgress(calculateMetersXOnly());
       
        DOTween.Sequence().AppendInterval(0.1f).AppendCallback(() => { DistrictProgress.DOValue(DistrictManager.getDistrictProgress(calculateMetersXOnly()), 0.1f); }).SetLoops(-1).SetId("ProgressionUpdate").Play();
    }

  

    /// <summary>
    /// Stops the show tween and the update loop, slides the panel out, and empties the slider at
    /// once.
    /// </summary>
    public void HideProgressionBar()
    {
        DOTween.Kill("ShowProgressionPanel");
        DOTween.Kill("ProgressionUpdate");
        DistrictProgressionMeter.DOPivotY(1f, 0.2f).SetEase(Ease.Linear).SetId("HideProgressionPanel");
        DistrictProgress.DOValue(0f, 0f);
    }   
}
