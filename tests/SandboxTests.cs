/*
 * Drives the sandbox scene, started by passing the sandbox name to Session, to check the slash
 * buttons and the parts built there: missiles, a city laid out in lines with buildings, a crossing
 * road with cars, and a wheel spun by the arrow keys. Checks read the screen text and the scene's
 * objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SandboxTests
{
    [Fact]
    public void ASlashButtonPlaysThatSlashWithItsSwoosh() => Isolated.Run(static () =>
    {
        var game = new Session(Play.Folder("sandbox"), 1, "sandbox");
        game.Wait(1);
        game.Execute("click Slash1");
        Assert.Contains("model SlashAnimation_1 (slash layer on), swoosh playing at Orientation1", game.Screen());
        game.Execute("click Slash3");
        game.Wait(1.5f);
        Assert.Contains("model SlashAnimation_3, swoosh playing at Orientation3", game.Screen());
        Assert.Empty(Engine.Errors);
    });

    [Fact]
    public void MissilesComeOverTimeTheCityIsBuiltInLinesAndTheArrowKeysSpinTheWheel() => Isolated.Run(static () =>
    {
        var game = new Session(Play.Folder("sandbox"), 2, "sandbox");
        game.Wait(1);
        Assert.Empty(Object.FindObjectsOfType<Missile>());
        // Level objects with a negative LineIndex are left out. The rest span 23 distinct lines on
        // seed 2.
        Assert.Equal(23, Object.FindObjectsOfType<LevelObject>().Select(l => l.LineIndex).Where(i => i >= 0).Distinct().Count());
        Assert.NotEmpty(Object.FindObjectsOfType<CustomBuilding>());
        // A crossing road runs on over the next lines, with a car lane in its middle, each car on its direction's side.
        Assert.NotEmpty(Object.FindObjectsOfType<CarLane>());
        Assert.All(Object.FindObjectsOfType<Car>(), c => Assert.Equal(c.direction, c.transform.localPosition.x < 0));
        // Each custom building has two children more than its number of floors.
        Assert.All(Object.FindObjectsOfType<CustomBuilding>(), b => Assert.Equal(b.numberOfFloors + 2, b.transform.childCount));
        // After the UpArrow key command and 3.5 s, two missiles exist and the wheel reads 12
        // rad/s.
        game.Execute("key UpArrow 1");
        game.Wait(3.5f);
        Assert.Equal(2, Object.FindObjectsOfType<Missile>().Length);
        Assert.Contains("wheel 12.0 rad/s, motion 0.12", game.Screen());
    });
}
