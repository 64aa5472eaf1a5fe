/*
 * Checks the runner and the level built around it: the distance on screen and segments made ahead,
 * jumps only from taps on the left half, obstacle choice on buildings, running up a ramp and a
 * mountain with no input, a speed arrow re-armed by enabling it again, the camera's reaction to a
 * turn trigger, and a city of least-size blocks. Most tests start a run with Play.Running, build
 * level pieces through the game's own methods, and then read positions and fields directly.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityStandardAssets.Characters.ThirdPerson;
using Xunit;

public class RunTests
{
    [Fact]
    public void ATapStartsARunThatCountsTheDistanceAndBuildsTheLevelAhead() => Isolated.Run(static () =>
    {
        Session game = Play.Running("run", 2);
        // Two seconds into the run there is no Meters label yet. Three seconds later it shows a
        // number from 10 to 200.
        Assert.DoesNotContain("Meters", game.Screen());
        game.Wait(3);
        int meters = int.Parse(Regex.Match(game.Screen(), "Meters \"(\\d+)\"").Groups[1].Value);
        Assert.InRange(meters, 10, 200);
        float runner = Object.FindObjectOfType<ThirdPersonCharacter>().transform.position.x;
        // Some segment already starts more than 50 m past the runner, which shows the level is
        // built ahead.
        Assert.Contains(Object.FindObjectsOfType<LevelSegment>(), s => s.transform.position.x > runner + 50);
        Assert.Empty(Engine.Errors);
    });

    [Fact]
    public void OnlyATapOnTheLeftHalfJumps() => Isolated.Run(static () =>
    {
        Session game = Play.Running("jump", 5);
        var runner = Object.FindObjectOfType<ThirdPersonCharacter>();
        // A press at 1440,540 leaves the runner grounded, so that point is outside the jumping
        // half. After release, a bare press makes it leave the ground.
        game.Execute("press 1440 540");
        game.Wait(0.2f);
        Assert.True(runner.m_IsGrounded);
        game.Execute("release");
        game.Execute("press");
        game.Wait(0.2f);
        Assert.False(runner.m_IsGrounded);
    });

    [Fact]
    public void AnObstacleSpawnerOnABuildingSpawnsFromTheOnBuildingList() => Isolated.Run(static () =>
    {
        Session game = Play.Running("obstacle", 1);
        // RemoveRange(1, 2) drops the second and third on-building obstacles, and new spawner
        // indexes are asked for. Every spawner made below is checked to spawn a RoofObstacle_0
        // child.
        Config.Instance.Prefabs.prefab_Obstacles_On_Buildings.RemoveRange(1, 2);
        DistrictManager.needNewIndexesForNextSpawner();
        Platform platform = Object.Instantiate(Config.Instance.Prefabs.prefab_Platform).GetComponent<Platform>();
        platform.isBuilding = true;
        platform.ramp2Dist = 200;
        LevelSegment segment = Object.FindObjectOfType<LevelSegment>();
        segment.obstaclesDensity = 1;
        // The returned enumerator is drained with MoveNext, so all of populatePlatform's steps run
        // here and not across frames.
        var steps = segment.populatePlatform(platform, new Vector3(1000, 0, 0), new Vector3(200, 10, 10), 2, false, 0, true);
        while (steps.MoveNext()) { }
        ObstacleSpawner[] spawners = platform.GetComponentsInChildren<ObstacleSpawner>();
        Assert.NotEmpty(spawners);
        foreach (ObstacleSpawner spawner in spawners)
        {
            spawner.spawn();
            Assert.StartsWith("RoofObstacle_0", spawner.transform.GetChild(0).name);
        }
    });

    [Fact]
    public void ARunWithNoInputRunsUpTheRampToAHigherLevel() => Isolated.Run(static () =>
    {
        // On this seed the level at x 98 starts 2.5 m higher, with a start ramp.
        Play.Running("ramp", 13, 3);
        Transform runner = MainLoop.Instance.player.transform;
        // Being past x 120 means the runner went up the ramp at x 98 and did not stop against it.
        Assert.True(runner.position.x > 120, $"the runner stopped at {runner.position}");
    });

    [Fact]
    public void ARunWithNoInputGoesUpAMountain() => Isolated.Run(static () =>
    {
        Session game = Play.Running("mountain", 2);
        Transform runner = MainLoop.Instance.player.transform;
        // A mountain built by the level's own code, in the air above the runner, who is put on its start.
        Platform mountain = Object.Instantiate(Config.Instance.Prefabs.prefab_Platform, runner.position + new Vector3(20, 40, 0), Quaternion.identity).GetComponent<Platform>();
        mountain.length = 6;
        mountain.mountainType = Platform.MountainType.Up;
        mountain.ramp1Type = mountain.ramp2Type = Platform.SideType.NoRamp;
        mountain.isBuilding = mountain.withBackBuilding = mountain.withFrontHologram = false;
        // The shape fields set above decide what buildIt builds, so they come first.
        mountain.buildIt(false);
        runner.position = mountain.transform.position + new Vector3(2, 0.5f, 0);
        game.Wait(5);
        // After 5 s the runner must be higher than the mountain's base plus its ramp height and
        // still running, not held against the slope.
        Assert.True(runner.position.y > mountain.transform.position.y + mountain.ramps_height, $"the runner is held at {runner.position}");
        Assert.True(MainLoop.Instance.IsPlayerRunning);
    });

    [Fact]
    public void ASpeedArrowEnabledAgainPushesTheRunnerOnce() => Isolated.Run(static () =>
    {
        Session game = Play.Running("arrow", 3);
        GameObject arrow = Play.Put(Config.Instance.Prefabs.prefab_SpeedArrow, 0, 50);
        game.Wait(2.5f);
        // The arrow is turned off and on again while it is far above the runner. It is then moved
        // 4 m ahead of the runner, and exactly one more SpeedArrow sound must be printed.
        arrow.SetActive(false);
        arrow.SetActive(true);
        game.Wait(2.5f);
        int before = Regex.Matches(Play.Printed.ToString(), "Audio: SpeedArrow").Count;
        arrow.transform.position = MainLoop.Instance.player.transform.position + new Vector3(4, 0, 0);
        game.Wait(0.5f);
        Assert.Equal(before + 1, Regex.Matches(Play.Printed.ToString(), "Audio: SpeedArrow").Count);
    });

    [Fact]
    public void ATurnAheadSpeedsUpTheCameraFollow() => Isolated.Run(static () =>
    {
        Session game = Play.Running("turn", 3);
        // The trigger sits under a parent named DirectionTrigger, 2 m ahead and 1 m up. The runner
        // passes it within a second, and the camera's smoothSpeedLevel becomes 25.
        GameObject turn = new GameObject("CameraTurnTrigger");
        turn.transform.SetParent(new GameObject("DirectionTrigger").transform);
        turn.AddComponent<BoxCollider>().isTrigger = true;
        turn.AddComponent<CameraTurnTrigger>();
        turn.transform.position = MainLoop.Instance.player.transform.position + new Vector3(2, 1, 0);
        game.Wait(1);
        Assert.Equal(25f, MainLoop.Instance.cameraManager.smoothSpeedLevel);
    });

    [Fact]
    public void ACityOfBlocksAllOfTheLeastSizeIsBuiltWhole() => Isolated.Run(static () =>
    {
        Session game = Play.Start("blocks");
        game.Wait(1);
        CitySegment city = Object.FindObjectOfType<CitySegment>();
        city.cleanForEditor();
        // Setting the maximum block distances to the minimum ones makes every block the least
        // size.
        city.maxBlockDistances = city.blockDistances;
        city.buildForEditor();
        // Twelve 14 m blocks with their 2 m sidewalks and streets start before the segment's 200 m end.
        Assert.Equal(11 * 14 + 2 + 2, city.realDistance);
    });
}
