using System.Collections.Generic;
using UnityEngine;
using static Kit;

/// <summary>
/// The prefab assets the game instantiates, with blank placeholder meshes of plausible size: platform
/// pieces ten metres long, a runner two metres tall, boxes for buildings, enemies and obstacles.
/// </summary>
class Prefabs
{
    public readonly PrefabCollection Collection = ScriptableObject.CreateInstance<PrefabCollection>();
    public GameObject CitySegment, LevelSegment, MenuSceneVfx, SlashWave, WideFloorFog, Plexus;
    public GameObject MainHit, EnemyDeath, Impact, Slash, PlayerDeath, Rain, Snow, Unlock, Unlocked, Swoosh, GameFog, MenuFog;
    public SpeedEffect Speed;
    public readonly List<GameObject> Skins = new List<GameObject>(), Weapons = new List<GameObject>(), Trails = new List<GameObject>();
    public readonly List<Sprite> SkinThumbnails = new List<Sprite>(), WeaponThumbnails = new List<Sprite>(), TrailThumbnails = new List<Sprite>();

    const int PlatformSets = 4;
    static readonly int Level = LayerMask.NameToLayer("Level");

    public Prefabs()
    {
        Level_();
        City();
        Items();
        Effects();
        Shop();
    }

    static GameObject Piece(string name, float length, float depth, int set)
    {
        GameObject piece = Asset(name).Look(new Vector3(length, 1, depth), new Vector3(0, -0.5f, 0), "Platform_" + set);
        piece.Box(new Vector3(length, 1, depth), new Vector3(0, -0.5f, 0));
        piece.layer = Level;
        return piece;
    }

    /// <summary>
    /// A ramp piece: its top slopes down along x from the height at its near end to 0 at its far end,
    /// and its mesh collider is that slope, so the track box of the platform leaves it out.
    /// </summary>
    static GameObject Ramp(string name, float length, float depth, float height, int set)
    {
        GameObject ramp = Asset(name);
        float x = length / 2, z = depth / 2;
        var mesh = new Mesh
        {
            name = name,
            vertices = new[] { new Vector3(-x, -1, -z), new Vector3(x, -1, -z), new Vector3(-x, height, -z), new Vector3(x, 0, -z),
                new Vector3(-x, -1, z), new Vector3(x, -1, z), new Vector3(-x, height, z), new Vector3(x, 0, z) },
            triangles = new[] { 2, 6, 7, 2, 7, 3 },
        };
        ramp.Add<MeshFilter>(f => f.sharedMesh = mesh);
        ramp.Add<MeshRenderer>(r => r.sharedMaterial = Mat("Platform_" + set));
        ramp.Add<MeshCollider>(c => c.sharedMesh = mesh);
        ramp.layer = Level;
        return ramp;
    }

    void Level_()
    {
        PrefabCollection p = Collection;
        GameObject platform = Asset("Platform");
        Platform track = platform.Add<Platform>();
        platform.Add<BoxCollider>(c => { c.enabled = false; c.size = Vector3.zero; });
        platform.layer = Level;
        p.prefab_Platform = platform;

        for (int set = 1; set <= PlatformSets; set++)
        {
            p.prefab_Middles.Add(Piece("Middle_" + set, 10, 6, set));
            p.prefab_Sides.Add(Piece("Side_" + set, 8, 6, set));
            p.prefab_Ramps.Add(Ramp("Ramp_" + set, 8, 6, track.ramps_height, set));
            p.prefab_FlatRamps.Add(Ramp("FlatRamp_" + set, 10, 6, track.ramps_height, set));
            p.prefab_Turns.Add(Piece("Turn_" + set, 6, 6, set));
        }

        LevelSegment = Asset("LevelSegment");
        LevelSegment.Add<LevelSegment>();
        LevelSegment.layer = Level;

        GameObject warp = Asset("Warp");
        warp.Add<Warp>();
        warp.Box(new Vector3(12, 20, 6), Vector3.zero, true);
        Obj("WarpLights", warp.transform).Look(new Vector3(12, 0.2f, 6), Vector3.zero, "Warp");
        p.prefab_Warp = warp;

        GameObject arrow = Asset("SpeedArrow").Look(new Vector3(2, 0.1f, 2), Vector3.zero, "SpeedArrow");
        arrow.Add<SpeedArrow>();
        p.prefab_SpeedArrow = arrow;
        p.prefab_SpeedArrowVFX = Effect("SpeedArrowVFX", 1f);

        GameObject direction = Asset("DirectionTrigger");
        direction.Add<DirectionTrigger>();
        direction.Box(new Vector3(6, 8, 6), new Vector3(0, 3, 0), true);
        GameObject cameraTurn = Obj("CameraTurnTrigger", direction.transform, new Vector3(-20, 0, 0));
        cameraTurn.Add<CameraTurnTrigger>();
        cameraTurn.Box(new Vector3(4, 20, 20), Vector3.zero, true);
        p.prefab_DirectionTrigger = direction;

        GameObject district = Asset("DistrictTrigger");
        district.Add<DistrictTrigger>();
        district.Box(new Vector3(4, 40, 40), Vector3.zero, true);
        p.prefab_DistrictTrigger = district;

        GameObject tutorial = Asset("TutorialTrigger");
        tutorial.Add<TutorialTrigger>();
        tutorial.Box(new Vector3(2, 40, 40), Vector3.zero, true);
        p.prefab_TutorialTrigger = tutorial;
        p.prefab_Trajectory1 = Trajectory("Trajectory1");
        p.prefab_Trajectory2 = Trajectory("Trajectory2");

        p.prefab_EnemySpawner = Asset("EnemySpawner");
        p.prefab_EnemySpawner.Add<EnemySpawner>();
        p.prefab_ObstacleSpawner = Asset("ObstacleSpawner");
        p.prefab_ObstacleSpawner.Add<ObstacleSpawner>();
        for (int i = 0; i < 6; i++) p.prefab_Enemies.Add(Enemy("Enemy_" + i, true));
        p.prefab_EnemiesTutorial.Add(Enemy("EnemyTutorial", false));
        p.prefab_EnemiesTutorial2.Add(Enemy("EnemyTutorialDistant", false));
        p.prefab_EnemyCars.Add(Enemy("EnemyCar", true));
        for (int i = 0; i < 3; i++)
        {
            p.prefab_Obstacles.Add(Obstacle("Obstacle_" + i, new Vector3(1.5f, 2.5f, 6)));
            p.prefab_Obstacles_On_Buildings.Add(Obstacle("RoofObstacle_" + i, new Vector3(2, 3, 6)));
        }

        p.prefab_Bonus1 = Bonus("BonusInvincibility", global::Bonus.BonusType.Invincibility);
        p.prefab_Bonus2 = Bonus("BonusMagnet", global::Bonus.BonusType.Magnet);
        p.prefab_Bonus1_OnPlayerVFX = Asset("InvincibilityOnPlayer").Look(new Vector3(1.5f, 2.2f, 1.5f), new Vector3(0, 0.6f, 0), "Shield");
        p.prefab_Bonus2_OnPlayerVFX = Asset("MagnetOnPlayer").Look(new Vector3(1.5f, 0.2f, 1.5f), Vector3.zero, "Magnet");
        GameObject magnet = Asset("FragmentMagnet");
        magnet.Add<SphereCollider>(c => c.isTrigger = true);
        magnet.Add<FragmentMagnet>();
        p.prefabFragmentMagnet = magnet;

        GameObject orb = Asset("Fragment").Look(new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero, "Orb");
        orb.Add<SphereCollider>(c => { c.isTrigger = true; c.radius = 0.4f; });
        orb.Add<Fragment>();
        p.prefab_Currency = orb;

        GameObject mega = Asset("FragmentMega").Look(new Vector3(1.5f, 1.5f, 1.5f), Vector3.zero, "MegaOrb");
        mega.Box(new Vector3(1.5f, 1.5f, 1.5f), Vector3.zero, true);
        mega.Add<FragmentMega>();
        for (int i = 0; i < 3; i++) Obj("MegaPart" + i, mega.transform).Look(new Vector3(0.6f, 0.6f, 0.6f), Vector3.zero, "MegaOrb");
        mega.SetActive(false);
        p.prefab_Mega = mega;
        p.prefab_Currency_Collected = Effect("OrbCollected", 1f);

        p.prefabs_fragPatterns.Add(Pattern("LineOfOrbs", "oooooooo\n"));
        p.prefabs_fragPatterns.Add(Pattern("ArchOfOrbs", "--oooo--\n-o----o-\no------o\n"));
        p.prefabs_fragPatterns.Add(Pattern("BlockOfOrbs", "oooo\noooo\n", repetition: 2));
        p.prefabs_fragLandmarks.Add(Pattern("MegaOrb", "-ooooooooo\n-ooooooooo\nXooooooooo\n"));

        GameObject lane = Asset("CarLane");
        lane.Add<CarLane>(l => l.prefab_Cars = new[] { Car("Car_0"), Car("Car_1") });
        p.prefab_CarLane = lane;
        p.prefab_Cars = lane.GetComponent<CarLane>().prefab_Cars[0];
    }

    static GameObject Trajectory(string name)
    {
        GameObject go = Asset(name).Look(new Vector3(12, 0.1f, 1), Vector3.zero, name);
        go.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("Vector1_44514F82", 0.8f);
        return go;
    }

    static GameObject Enemy(string name, bool gravity)
    {
        GameObject enemy = Asset(name).Look(new Vector3(1, 1.8f, 1), new Vector3(0, 0.9f, 0), "Enemy");
        enemy.layer = LayerMask.NameToLayer("Enemy");
        enemy.Box(new Vector3(1, 1.8f, 1), new Vector3(0, 0.9f, 0));
        enemy.Add<Rigidbody>(r => r.useGravity = gravity);
        enemy.Add<ConstantForce>();
        enemy.Clips("Idle", ("Idle", 1f, 0), ("MoveAnimation", 0.8f, 0), ("MoveAnimationForTutorial", 0.8f, 0));
        enemy.Add<Enemy>(e => e.heigthFromFloor = gravity ? 0 : 3f);
        Obj("Core", enemy.transform, new Vector3(0, 0.9f, 0)).Look(new Vector3(0.4f, 0.4f, 0.4f), Vector3.zero, "EnemyCore");
        return enemy;
    }

    static GameObject Obstacle(string name, Vector3 size)
    {
        GameObject obstacle = Asset(name).Look(size, new Vector3(0, size.y / 2, 0), "Obstacle");
        obstacle.layer = LayerMask.NameToLayer("Obstacle");
        obstacle.Box(size, new Vector3(0, size.y / 2, 0));
        obstacle.Add<Rigidbody>(r => r.constraints = RigidbodyConstraints.FreezeRotation);
        obstacle.Add<Obstacle>();
        Obj("Core", obstacle.transform).Look(new Vector3(0.5f, 0.5f, 0.5f), Vector3.zero, "ObstacleCore");
        return obstacle;
    }

    static GameObject Bonus(string name, Bonus.BonusType type)
    {
        GameObject bonus = Asset(name);
        bonus.Add<SphereCollider>(c => { c.isTrigger = true; c.radius = 0.8f; });
        bonus.Add<LODGroup>();
        bonus.Add<Bonus>(b => b.type = type);
        Obj("Pickup", bonus.transform).Look(new Vector3(1, 1, 1), Vector3.zero, name);
        return bonus;
    }

    static GameObject Pattern(string name, string pattern, int repetition = 1)
    {
        GameObject go = Asset(name);
        go.Add<FragPattern>(f => { f.pattern = pattern; f.repetition = repetition; });
        return go;
    }

    static GameObject Car(string name)
    {
        GameObject car = Asset(name).Look(new Vector3(2, 1.4f, 4.5f), new Vector3(0, 0.7f, 0), "Car");
        car.Box(new Vector3(2, 1.4f, 4.5f), new Vector3(0, 0.7f, 0));
        car.Add<Car>();
        return car;
    }

    static GameObject Effect(string name, float lifetime)
    {
        GameObject go = Asset(name);
        go.Particles(lifetime);
        go.Add<DestroyAfterDelay>(d => d.delay = lifetime);
        return go;
    }

    /// <summary>
    /// Buildings: the wrapper, CScape boxes scaled to 0.6 m floors (1.68 floors a metre fill the height under
    /// a platform), rooftop props.
    /// </summary>
    void City()
    {
        PrefabCollection p = Collection;
        for (int i = 0; i < 2; i++)
        {
            p.BuildingsList.Add(CScape("CityBuilding_" + i, 0.2f));
            p.BuildingsForPlatformsList.Add(CScape("PlatformBuilding_" + i, 0.2f));
        }
        GameObject wrapper = Asset("BuildingWrapper");
        wrapper.Add<BuildingWrapper>(b =>
        {
            b.nightColors = new[] { new Color(0.2f, 0.5f, 0.9f), new Color(0.9f, 0.3f, 0.6f), new Color(0.4f, 0.9f, 0.5f) };
            b.maxMatIndex = b.maxMatIndex1 = b.maxMatIndex2 = b.maxMatIndex4 = 4;
            b.panelDensity = 0;
        });
        wrapper.Add<RooftopGenerator>(r => r.greeblesDensity = 20);
        wrapper.Add<MeshRenderer>();
        p.prefab_Building = wrapper;

        p.BarPanelList.Add(Asset("BarPanel").Look(new Vector3(0.2f, 0.1f, 0.05f), Vector3.zero, "Neon"));
        p.prefab_Panel_Random.Add(Asset("AdPanel").Look(new Vector3(0.3f, 0.2f, 0.02f), Vector3.zero, "Ad"));
        p.TopHologramList.Add(Hologram("TopHologram", new Vector3(20, 20, 1)));
        p.FrontHologramList.Add(Hologram("FrontHologram", new Vector3(8, 6, 0.2f)));
        p.LandmarkList.Add(Prop("Antenna", new Vector3(3, 12, 3)));
        p.GreebleList.Add(Prop("AirUnit", new Vector3(2, 1.5f, 2)));
        p.GreebleList.Add(Prop("Vent", new Vector3(1, 1, 1)));
        GameObject structures = Asset("Structures");
        structures.Add<StructureGroup>(s => { s.Structures = new[] { Prop("Tank", new Vector3(3, 4, 3)) }; s.density = 0.05f; });
        p.StructureList.Add(structures);
        p.InLineList.Add(Line("SolarPanels", Prop("SolarPanel", new Vector3(2, 0.5f, 1))));
        p.EdgeLineList.Add(Line("Fence", Prop("FencePart", new Vector3(2, 1, 0.2f))));

        CitySegment = Asset("CitySegment");
        CitySegment.Add<CitySegment>();
    }

    static GameObject CScape(string name, float scale)
    {
        GameObject building = Asset(name);
        building.tag = "Building";
        building.transform.localScale = Vector3.one * scale;
        building.Add<CScape.BuildingModifier>();
        building.Add<BuildingCollider>();
        return building;
    }

    static GameObject Hologram(string name, Vector3 size)
    {
        GameObject go = Asset(name).Look(size, Vector3.zero, "Hologram");
        go.Add<Hologram>();
        return go;
    }

    static GameObject Prop(string name, Vector3 size)
    {
        GameObject go = Asset(name).Look(size, new Vector3(0, size.y / 2, 0), "Roof");
        go.Add<RooftopItem>(r => r.constantScaleFactor = 1f);
        return go;
    }

    static GameObject Line(string name, GameObject item)
    {
        GameObject go = Asset(name);
        go.Add<RooftopLine>(l => { l.rooftopItems = new[] { item }; l.spacing = 1.5f; l.density = 0.7f; });
        return go;
    }

    void Items()
    {
        Speed = Asset("SpeedEffect").Add<SpeedEffect>(s =>
        {
            s.streak1 = Obj("Streak1", s.transform);
            s.streak1.Particles();
            s.streak2 = Obj("Streak2", s.transform);
            s.streak2.Particles();
        });

        GameObject rain = Asset("Rain");
        rain.Add<RainEffect>(r =>
        {
            r.rain1 = Obj("Rain1", rain.transform).Particles();
            r.rain2 = Obj("Rain2", rain.transform).Particles();
            r.rain3 = Obj("Rain3", rain.transform).Particles();
            r.heavyRainElements = new[] { Obj("HeavyRain", rain.transform) };
        });
        Rain = rain;
        Snow = Asset("Snow");
        Snow.Particles();

        Swoosh = Asset("Swoosh");
        Swoosh.Add<SwooshEffect>(s =>
        {
            s.Orientations = Obj("Orientations", Swoosh.transform);
            for (int i = 1; i <= 7; i++) Obj("Orientation" + i, s.Orientations.transform).transform.localRotation = Quaternion.Euler(0, 0, i * 45);
            s.SwooshVfx = Obj("SwooshParticles", Swoosh.transform).Particles(0.3f);
        });

        SlashWave = Asset("SlashWave");
        SlashWave.Add<SlashWave>(w =>
        {
            w.Trail = Obj("Trail", SlashWave.transform).Particles();
            w.SwordSpawnEffect = Obj("SwordSpawnEffect", SlashWave.transform).Particles();
            GameObject sword = Obj("Sword", SlashWave.transform);
            w.Sword = sword.Particles();
            w.SwordMesh = sword.Add<ParticleSystemRenderer>();
            GameObject effect = Obj("SwordEffect", SlashWave.transform);
            w.SwordEffect = effect.Particles();
            effect.Add<ParticleSystemRenderer>(r => r.sharedMaterial = Mat("SwordDissolve"));
            w.SlashWaveParameters.DissolveOutTime = 0.3f;
            w.SlashWaveParameters.KeyFrameToUse = 1;
        });

        WideFloorFog = Asset("WideFloorFog");
        WideFloorFog.Particles();
        Plexus = Asset("Plexus");
        Plexus.Particles();
        GameFog = Asset("GameCameraFog");
        GameFog.Add<VerticalFog>();
        MenuFog = Asset("MenuCameraFog");
        MenuFog.Add<VerticalFog>();
        MenuSceneVfx = Asset("MenuSceneVFX");
        MenuSceneVfx.Add<ParticuleSystemActivator>();
        MenuSceneVfx.Particles();
    }

    void Effects()
    {
        MainHit = Effect("MainHit", 1f);
        EnemyDeath = Effect("EnemyDeath", 2f);
        Impact = Asset("Impact");
        Impact.Particles(0.5f);
        Slash = Asset("SlashVfx");
        Slash.Particles(0.4f);
        PlayerDeath = Asset("PlayerDeath");
        PlayerDeath.Particles(2f);
        Unlock = Asset("UnlockVfx");
        Unlock.Particles(1f);
        Unlocked = Asset("UnlockedVfx");
        Unlocked.Particles(1f);
    }

    /// <summary>The shop's items, named name.price as the shop reads them; the first of each list is the free default.</summary>
    void Shop()
    {
        string[] skins = { "P1_L1.0", "P1_L2.750", "P1_L3.1500", "P2_L1.3000", "P2_L2.6000", "P2_L3.12000" };
        string[] weapons = { "W_CG_1.0", "W_CG_2.1000", "W_CG_3.2500", "W_KT_1.5000", "W_KT_2.10000", "W_KT_3.25000" };
        string[] trails = { "Trail_Base_Blue.0", "Trail_Base_Red.400", "Trail_Base_Gold.2000" };
        foreach (string s in skins)
        {
            GameObject skin = Asset(s);
            Obj("Rig", skin.transform);
            Obj("Body", skin.transform).Add<SkinnedMeshRenderer>(r =>
            {
                r.sharedMesh = Mesh.Box(new Vector3(0, 0.9f, 0), new Vector3(0.6f, 1.8f, 0.4f), s);
                r.sharedMaterial = Mat("Skin_" + s.Split('.')[0]);
            });
            Skins.Add(skin);
            SkinThumbnails.Add(new Sprite { name = s.Split('.')[0] });
        }
        foreach (string w in weapons)
        {
            Weapons.Add(Asset(w).Look(new Vector3(0.1f, 1.2f, 0.1f), new Vector3(0, 0.6f, 0), "Weapon_" + w.Split('.')[0]));
            WeaponThumbnails.Add(new Sprite { name = w.Split('.')[0] });
        }
        foreach (string t in trails)
        {
            GameObject trail = Asset(t);
            trail.Add<TrailRenderer>(r => r.sharedMaterial = Mat(t.Split('.')[0]));
            Trails.Add(trail);
            TrailThumbnails.Add(new Sprite { name = t.Split('.')[0] });
        }
    }
}
