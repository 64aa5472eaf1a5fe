/*
 * Plays whole runs to their end and checks what the run over does with the profile and the outside
 * services. PlayARun starts from the main menu, slashes one enemy, dies on a second, clicks Skip
 * and returns the distance read at death. The tests then read PlayerData.json and the printed log
 * for the saved totals, achievements, leaderboard score, notifications and the rating popup. Each
 * test seeds its own profile with Play.Profile, so the totals start from known numbers.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class RunOverTests
{
    /// <summary>Slashes an enemy, then runs into another and skips the revive: the run is over.</summary>
    static int PlayARun(Session game)
    {
        game.Wait(4);
        game.Execute("tap");
        game.Wait(3);
        // The swipe runs from 200 px above to 200 px below the enemy's screen point, across it,
        // which gives the run one kill.
        Vector3 at = Play.OnScreen(Play.EnemyAhead(12));
        game.Execute($"swipe {at.x} {at.y + 200} {at.x} {at.y - 200}");
        game.Wait(1);
        Play.EnemyAhead(8);
        game.Wait(6);
        // The distance is read before Skip, while the runner lies dead, so it is the run's final
        // distance.
        int distance = MainLoop.Instance.calculateMeters();
        game.Execute("click Skip");
        game.Wait(4);
        return distance;
    }

    [Fact]
    public void ARunsEndAddsItsDistanceAndKillsToTheSavedTotalsAndChecksTheAchievements() => Isolated.Run(static () =>
    {
        Play.Profile("totals", p => { p.isTutorialCompleted = true; p.totalEnemiesKill = 9; p.totalDistance = 100; p.runNumber = 2; });
        Session game = Play.Start("totals");
        int distance = PlayARun(game);
        string saved = File.ReadAllText(Path.Combine(Play.Folder("totals"), "PlayerData.json"));
        // The profile was seeded with runNumber 2, 9 kills and 100 m, so after one run the saved
        // values are 3, 10 and 100 plus the distance.
        Assert.Contains("\"runNumber\":3", saved);
        Assert.Contains("\"totalEnemiesKill\":10", saved);
        Assert.Contains($"\"totalDistance\":{100 + distance}", saved);
        string printed = Play.Printed.ToString();
        Assert.Contains("Game services: achievement Slash1 unlocked", printed);
        Assert.Contains("Game services: achievement Distance1 at", printed);
        Assert.Contains("Game services: achievement District1 at", printed);
        Assert.Contains("Game services: achievement Fragment1 at", printed);
        Assert.Contains("Game services: achievement Jump1 at", printed);
        Assert.Contains($"Game services: score {distance} submitted to SlashrunLeaderboard", printed);
        Assert.Contains("Firebase: Run_over Death=Enemy_", printed);
    });

    [Fact]
    public void TheGameOverScreenSchedulesSevenNotificationsAndAsksForARatingOnTheEighthRunsBest() => Isolated.Run(static () =>
    {
        // runNumber 7 makes this run the eighth, the one whose game over asks for a rating.
        Play.Profile("rate", p => { p.isTutorialCompleted = true; p.totalEnemiesKill = 2; p.runNumber = 7; });
        Session game = Play.Start("rate");
        PlayARun(game);
        Assert.Equal(7, UM_NotificationController.Instance.Scheduled.Count);
        Assert.Contains("[Popup] Do you like Slashrun? [No] [Yes]", game.Screen());
        // Answering No and then Yes leads to a mail share, and the app is not marked as rated.
        game.Execute("popup No");
        game.Execute("popup Yes");
        Assert.Contains("Share: mail to ", Play.Printed.ToString());
        Assert.False(PlayerDataManager.playerData.RateUsFlow.isAppRated);

        game.Execute("click Play");
        game.Wait(2);
        PlayARun(game);
        // The following run's game over shows no popup.
        Assert.DoesNotContain("[Popup]", game.Screen());
    });

    [Fact]
    public void ADistanceAchievementStaysBelowItsGoalUntilTheTotalDistanceReachesIt() => Isolated.Run(static () =>
    {
        // Starting from 600 m, two short runs keep the total between 601 and 999. Distance1 is
        // reported as progress but never unlocked.
        Play.Profile("marathon", p => { p.isTutorialCompleted = true; p.totalEnemiesKill = 2; p.totalDistance = 600; });
        Session game = Play.Start("marathon");
        PlayARun(game);
        game.Execute("click Play");
        game.Wait(2);
        PlayARun(game);
        Assert.InRange(PlayerDataManager.playerData.totalDistance, 601, 999);
        Assert.DoesNotContain("achievement Distance1 unlocked", Play.Printed.ToString());
    });
}
