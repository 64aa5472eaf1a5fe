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
        Assert.DoesNotContain("Meters", game.Screen());
        game.Wait(3);
        int meters = int.Parse(Regex.Match(game.Screen(), "Meters \"(\\d+)\"").Groups[1].Value);
        Assert.InRange(meters, 10, 200);
        float runner = Object.FindObjectOfType<ThirdPersonCharacter>().transform.position.x;
        Assert.Contains(Object.FindObjectsOfType<LevelSegment>(), s => s.transform.position.x > runner + 50);
        Assert.Empty(Engine.Errors);
    });

    [Fact]
    public void OnlyATapOnTheLeftHalfJumps() => Isolated.Run(static () =>
    {
        Session game = Play.Running("jump", 5);
        var runner = Object.FindObjectOfType<ThirdPersonCharacter>();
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
        Play.Veteran("obstacle");
        Session game = Play.Start("obstacle");
        game.Wait(1);
        var spawner = Object.Instantiate(Config.Instance.Prefabs.prefab_ObstacleSpawner).GetComponent<ObstacleSpawner>();
        spawner.setIsOnBuilding(true);
        DistrictManager.obstacleSpawner(spawner);
        spawner.spawn();
        Assert.StartsWith("RoofObstacle_", spawner.transform.GetChild(0).name);
    });
}
