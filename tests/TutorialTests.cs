/*
 * Drives the game through scripted sessions to check the first-run tutorial. Each test runs inside
 * Isolated.Run, prepares a named save folder with Play.Clean or Play.Veteran, and starts a
 * Session. It then feeds the session commands such as tap, swipe, hold and quit, calling Play.Hint
 * with the hint expected at each stage. Assertions read the screen text, the printed log, static
 * game state and the saved player data.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    [Fact]
    public void TheFirstRunSlowsTimeForTheFirstHintAndATapClosesIt() => Isolated.Run(static () =>
    {
        Play.Clean("hint");
        Session game = Play.Start("hint");
        game.Wait(5);
        game.Execute("tap");
        Play.Hint(game, "TAP & HOLD TO JUMP");
        // While the first hint is shown, time runs at under a tenth of normal speed, and the next
        // tap must restore exactly 1.
        Assert.True(Time.timeScale < 0.1f);
        game.Execute("tap");
        Assert.Equal(1f, Time.timeScale);
        game.Wait(0.5f);
        Assert.DoesNotContain("TAP & HOLD TO JUMP", game.Screen());
        Assert.Contains("Firebase: Tutorial_start", Play.Printed.ToString());
    });

    [Fact]
    public void SlashingTheDistantEnemyLeadsToTheLongJumpAndADeathThereRestartsTheTutorialWithoutAGameOver() => Isolated.Run(static () =>
    {
        Play.Clean("tutorial");
        Session game = Play.Start("tutorial");
        game.Wait(5);
        game.Execute("tap");
        Play.Hint(game, "TAP & HOLD TO JUMP");
        game.Execute("tap");
        Play.Hint(game, "TRY A TRIPLE JUMP!");
        game.Execute("tap");
        Play.Hint(game, "SWIPE IT TO SLASH IT");
        // Picks the tutorial enemy of the Slash kind, and swipes vertically through its screen
        // position from 200 above to 200 below.
        Enemy enemy = Object.FindObjectsOfType<Enemy>().First(e => e.isTutorialEnemy && e.TutorialType == SlashTutorialType.Slash);
        Vector3 at = Play.OnScreen(enemy);
        game.Execute($"swipe {at.x} {at.y + 200} {at.x} {at.y - 200}");
        Play.Hint(game, "SLASH DISTANT ENEMIES!");
        at = Play.OnScreen(Object.FindObjectsOfType<Enemy>().First(e => e.isTutorialEnemy && e.TutorialType == SlashTutorialType.LongDistance));
        game.Execute($"swipe {at.x} {at.y + 200} {at.x} {at.y - 200}");
        Play.Hint(game, "HOLD FOR LONG JUMP!");
        Assert.DoesNotContain("Tutorial_jump_death", Play.Printed.ToString());
        // Tapping instead of holding at the long-jump hint is, per the test name, a death. The
        // checks after it require a retry message, a still-running player, no continue or
        // game-over screen, no high score and no ad.
        game.Execute("tap");
        game.Wait(2);
        string screen = game.Screen();
        Assert.Matches("ALMOST THERE!|TRY AGAIN!", screen);
        Assert.DoesNotContain("[Continue]", screen);
        Assert.DoesNotContain("[GameOver]", screen);
        Assert.True(MainLoop.Instance.IsPlayerRunning);
        Assert.Equal(0, PlayerDataManager.playerData.HighScore);
        Assert.DoesNotContain("MoPub: showing", Play.Printed.ToString());

        // After the restart, only the jump hints are checked on the way back to the long jump.
        Play.Hint(game, "TAP & HOLD TO JUMP");
        game.Execute("tap");
        Play.Hint(game, "TRY A TRIPLE JUMP!");
        game.Execute("tap");
        Play.Hint(game, "HOLD FOR LONG JUMP!");
        game.Execute("hold 1.6");
        Play.Hint(game, "EPIC JUMP!");
        Assert.Equal(0, MainLoop.GestureUICounter);
        game.Execute("quit");
        // Quitting must have written the completed flag into this session's PlayerData.json.
        Assert.Contains("\"isTutorialCompleted\":true", File.ReadAllText(Path.Combine(Play.Folder("tutorial"), "PlayerData.json")));
        Assert.Empty(Engine.Errors);
    });

    [Fact]
    public void ASecondTutorialPlatformOfFortyStepsStillGetsTheSlashEnemy() => Isolated.Run(static () =>
    {
        Play.Veteran("short-platform");
        Session game = Play.Start("short-platform");
        game.Wait(5);
        game.Execute("tap");
        game.Wait(1);
        LevelSegment segment = Object.FindObjectOfType<LevelSegment>();
        Platform platform = Object.Instantiate(Config.Instance.Prefabs.prefab_Platform).GetComponent<Platform>();
        platform.isSecondTutorialPlatform = true;
        // The platform is 40 wide, placed at x 1000. The returned enumerator is stepped to its end
        // here so the platform is filled at once.
        var steps = segment.populatePlatform(platform, new Vector3(1000, 0, 0), new Vector3(40, 10, 10), 2, false, 0, true);
        while (steps.MoveNext()) { }
        // At least one child spawner must trigger the Slash tutorial.
        Assert.Contains(platform.GetComponentsInChildren<EnemySpawner>(), s => s.trigTutorial == SlashTutorialType.Slash);
    });
}
