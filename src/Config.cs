/*
 * Holds game-wide settings. Static runtime state (speed, current hue and palette index, kill
 * distance, layer indexes) is shared across scripts, while inspector-assigned effect prefabs,
 * skyboxes and a hue palette are reached through the singleton Instance. Awake resolves the layer
 * indexes by name and drops null prefab entries before handing on to the base singleton setup.
 */
using UnityEngine;
using EnumeratorExtension;

public class Config : GenericSingleton<Config> {

    public static float speed = 0.0f;
    public static int LineIndexRemoved = -1;
    public static float currentHue = 0f;
    public static int currentColorIndex = 0;

    [Header("Camera Culling Distances")]
    public static float DefaultKillX = -200;
    /// <summary>
    /// Static initializers run in declaration order, so killX starts at DefaultKillX, -200.
    /// </summary>
    public static float killX = DefaultKillX;

	[Header("VFX")]
	public GameObject MainHit;
    public GameObject EnemyOnDeathEffect;
	public GameObject ImpactVfx;
	public GameObject SlashVfx;
	public GameObject PlayerOnDeathVfx;
	public SpeedEffect speedEffect;
	public GameObject RainVfx;
    public GameObject SnowVfx;
	public GameObject UnlockVfx;
	public GameObject UnlockedVfx;
	public GameObject SwooshVfx;
	public GameObject MainCameraVerticalFog;
	public GameObject MenuCameraVerticalFog;
	public GameObject MenuCameraPlexus;

	[Header("Environment")]
	public Material[] skyBoxes;

	public static int obstacleLayer;
	public static int enemyLayer;
	public static int levelLayer;
	public static int floorLayer;
	public static int cityPanelsLayer;

    public SegmentsManager SegmentManager;

    public PrefabCollection Prefabs;

    public float levelSpawnDistances = 150f;

    [Range(-180f, 180f)]
	public float[] hues = new float[]{ 79.10362f };
	/// <summary>
	/// EffectManager reads fogTints with the same index as hues, so this array needs at least as
	/// many entries as hues.
	/// </summary>
	public Color[] fogTints = new Color[]{ Color.white };

    protected override void Awake()
    {
        obstacleLayer = LayerMask.NameToLayer("Obstacle");
        enemyLayer = LayerMask.NameToLayer("Enemy");
        levelLayer = LayerMask.NameToLayer("Level");
        floorLayer = LayerMask.NameToLayer("Floor");
        cityPanelsLayer = LayerMask.NameToLayer("CityPanels");

        Prefabs.PurgeNullItems();

        base.Awake();
    }
}
