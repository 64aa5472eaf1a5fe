/*
 * Builds a test scene in the constructor and keeps the animator, swoosh and wheel body in fields.
 * The constructor wires the slash model, its effects and the sandbox player to UI buttons, and
 * registers prefabs for the level builder. WorldLine reads those fields, along with every live
 * Missile and LevelObject, into the one state line that Session prints below the screen.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

/// <summary>
/// The small scene of the components the main scene does not use, one of each: the slash test model
/// with its buttons, a missile generator, the city level builder with its Resources prefabs, a wheel
/// spun by the arrow keys, a scale slider and a mesh deformer.
/// </summary>
public class SandboxScene
{
    readonly Animator model;
    readonly SwooshEffect swoosh;
    readonly Rigidbody wheel;

    public SandboxScene()
    {
        GameLoader.CurrentGameConfig = ScriptableObject.CreateInstance<GameConfig>();
        var prefabs = new Prefabs();

        model = Obj("Model").Look(new Vector3(0.6f, 1.8f, 0.4f), new Vector3(0, 0.9f, 0), "Skin_P1_L1")
            .Clips("Idle", ("Idle", 1f, 0));
        // Seven slash states go on animator layer 1, half a second each; WorldLine checks these
        // same names on that layer.
        for (int i = 1; i <= 7; i++) model.clips.Add(new Animator.AnimationClipInfo { state = "SlashAnimation_" + i, length = 0.5f, layer = 1 });
        swoosh = Object.Instantiate(prefabs.Swoosh, model.transform).GetComponent<SwooshEffect>();
        GameObject wave = Asset("WaveEffect");
        wave.Particles(0.5f);
        wave.Add<DestroyAfterDelay>(d => d.delay = 0.5f);
        SandboxPlayer player = Obj("SandboxPlayer").Add<SandboxPlayer>(p =>
        {
            p.PlayerAnimator = model;
            p.Swooshvfx = swoosh;
            p.WaveEffect = wave;
        });

        Transform canvas = UI("Sandbox", null, new Vector2(1920, 1080)).Add<Canvas>().transform;
        // Slash1 to Slash7 pass their own number to OnSlash, so Slash3 passes 3; Run and Crouch
        // pass the animator parameter name instead.
        for (int i = 1; i <= 7; i++) Button("Slash" + i, canvas, player, "OnSlash", i);
        Button("Run", canvas, player, "OnPlayAnim", "Run");
        Button("Crouch", canvas, player, "OnPlayAnimBool", "Crouch");

        GameObject missile = Asset("Missile").Look(new Vector3(0.3f, 0.3f, 1.5f), Vector3.zero, "Missile");
        missile.Add<Rigidbody>(r => r.useGravity = false);
        missile.Add<Missile>();
        Obj("MissileGenerator").Add<MissileGenerator>(m => m.prefab_Missiles = new[] { missile });

        Piece("Building Block", 1).Box(Vector3.one, Vector3.zero, true);
        Piece("BuildingWrapper", 1);
        Piece("Custom Building", 0).Add<CustomBuilding>();
        // There are two variants each of centre building, floor and roof, with heights 1, 0.5 and
        // 0.3.
        for (int i = 1; i <= 2; i++)
        {
            Piece("Buildings/Center/building_center_" + i, 1);
            Piece("Buildings/Center/building_center_floor_" + i, 0.5f);
            Piece("Buildings/Center/building_center_roof_" + i, 0.3f);
        }
        Resources.Register("Prefabs/Cars/CarLane", prefabs.Collection.prefab_CarLane);
        Obj("LevelBuilder").Add<LevelBuilder>(b =>
        {
            b.blockBorder = 0.5f;
            b.firstRowDensity = 0.8f;
            b.cityLenth = 20;
            b.frontCityDepth = 10;
        });

        GameObject wheelObject = Obj("Wheel", null, new Vector3(0, 0, -5)).Look(new Vector3(0.3f, 1, 1), Vector3.zero, "Wheel");
        // With its position frozen the wheel can only turn; WorldLine reports its angular velocity
        // about x.
        wheel = wheelObject.Add<Rigidbody>(r => { r.useGravity = false; r.constraints = RigidbodyConstraints.FreezePosition; });
        wheelObject.Add<ExampleWheelController>(w => { w.acceleration = 20; w.motionVectorRenderer = wheelObject.GetComponent<Renderer>(); });

        Obj("ScaleSlider", null, new Vector3(5, 0, -5)).Look(Vector3.one, Vector3.zero, "Slider").Add<ScaleSlider>(s => s.scale = 3);

        // The deformer sits on a flat ground box, with four corner objects LD, RD, LT and RT
        // parented to it.
        GameObject ffd = Obj("FFD", null, new Vector3(-5, 0, -5)).Look(new Vector3(2, 0.1f, 2), Vector3.zero, "Ground");
        ffd.Add<CScape.FFD>(f =>
        {
            f.updateMesh = f.align = true;
            f.LDG = Obj("LD", ffd.transform);
            f.RDG = Obj("RD", ffd.transform);
            f.LTG = Obj("LT", ffd.transform);
            f.RTG = Obj("RT", ffd.transform);
        });
    }

    /// <summary>A blank Resources prefab under Prefabs/, a box as high as given (a building piece stacks on its depth).</summary>
    static GameObject Piece(string path, float height)
    {
        // The asset takes the last path segment as its name; for Building Block, LastIndexOf gives
        // -1, so the whole string is used.
        GameObject go = Asset(path.Substring(path.LastIndexOf('/') + 1));
        // Height 0, as for Custom Building, skips the look; otherwise the size passed is (1,
        // height, height).
        if (height > 0) go.Look(new Vector3(1, height, height), Vector3.zero, "Building");
        go.Add<LevelObject>();
        // The Level tag and LevelObject mark each piece; WorldLine counts LevelObjects as city
        // pieces.
        go.tag = "Level";
        Resources.Register("Prefabs/" + path, go);
        return go;
    }

    static void Button(string name, Transform parent, SandboxPlayer target, string method, object argument)
    {
        GameObject go = UI(name, parent);
        go.Add<Image>();
        go.Add<Button>().onClick.Wire(target, method, argument);
    }

    public string WorldLine()
    {
        var c = CultureInfo.InvariantCulture;
        // The first of the seven slash names active on layer 1 is shown, or Idle when none is.
        string state = Enumerable.Range(1, 7).Select(i => "SlashAnimation_" + i).FirstOrDefault(s => model.GetCurrentAnimatorStateInfo(1).IsName(s)) ?? "Idle";
        string line = string.Format(c, "[World] model {0}{1}, swoosh {2} at {3} | Run {4} Crouch {5} | facing {6:0}°",
            state, model.GetLayerWeight(1) > 0 ? " (slash layer on)" : "", swoosh.SwooshVfx.isPlaying ? "playing" : "stopped",
            swoosh.SwooshVfx.transform.parent.name, model.GetFloat("Run"), model.GetBool("Crouch"), model.transform.eulerAngles.y);
        // City lines count distinct LineIndex values of 0 or more, so a piece with a negative
        // index adds only to the piece count.
        LevelObject[] city = Object.FindObjectsOfType<LevelObject>();
        line += string.Format(c, " | missiles {0} | city lines {1}, {2} pieces | wheel {3:0.0} rad/s, motion {4:0.00}",
            Object.FindObjectsOfType<Missile>().Length, city.Select(l => l.LineIndex).Where(i => i >= 0).Distinct().Count(), city.Length,
            -wheel.angularVelocity.x + 0f, wheel.GetComponent<Renderer>().material.GetFloat("_MotionAmount") + 0f);
        return line;
    }
}
