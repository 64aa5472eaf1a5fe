/*
 * Checks what happens when the runner dies on an enemy: the revive offered once a run, the skip to
 * game over with its orb-doubling ad, a countdown that ends the run by itself, and an orb that
 * lands after death. Each test starts a run of a veteran profile inside Isolated.Run and kills the
 * runner with DieOnAnEnemy. It then clicks through the death screens and reads the screen text,
 * the static game state and the saved file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class DeathTests
{
    /// <summary>
    /// Spawns an enemy 8 m ahead on the runner's platform and lets 6 s pass with no input so the
    /// runner meets it. The assert stops the test if the runner is still running, so the screen
    /// checks that follow are about a real death.
    /// </summary>
    static void DieOnAnEnemy(Session game)
    {
        Play.EnemyAhead(8);
        game.Wait(6);
        Assert.False(MainLoop.Instance.IsPlayerRunning);
    }

    [Fact]
    public void ARevivePutsTheRunnerBackOnceARunAndANewRunMayReviveAgain() => Isolated.Run(static () =>
    {
        Session game = Play.Running("revive", 4);
        DieOnAnEnemy(game);
        // [Continue] is the revive screen of the first death in a run.
        Assert.Contains("[Continue]", game.Screen());
        game.Execute("click Revive");
        game.Wait(2);
        Assert.True(MainLoop.Instance.IsPlayerRunning);
        // The revive turns GodMode on and moves the runner forward again, and GodMode is off 5 s
        // later.
        Assert.True(GameLoader.CurrentGameConfig.GodMode);
        Assert.True(MainLoop.Instance.player.GetComponent<Rigidbody>().velocity.x > 1);
        game.Wait(5);
        Assert.False(GameLoader.CurrentGameConfig.GodMode);

        // A second death in the same run offers no revive and goes straight to game over.
        DieOnAnEnemy(game);
        string screen = game.Screen();
        Assert.DoesNotContain("[Continue]", screen);
        Assert.Contains("[GameOver]", screen);

        game.Wait(2);
        game.Execute("click Play");
        game.Wait(6);
        DieOnAnEnemy(game);
        // A new run started from game over offers the revive again, this time behind an ad.
        Assert.Contains("(WatchAd/Revive)", game.Screen());
        Assert.Empty(Engine.Errors);
    });

    [Fact]
    public void SkippingGoesToGameOverWhereTheAdDoublesTheRunsOrbs() => Isolated.Run(static () =>
    {
        Session game = Play.Running("double", 4);
        DieOnAnEnemy(game);
        game.Execute("click Skip");
        game.Wait(3);
        int orbs = MainLoop.Instance.FragmentsCollectedDuringRun;
        Assert.True(orbs > 0);
        // A new profile starts with 500 orbs, so skipping banks the run's orbs once. For example,
        // 12 orbs give 512, the ad makes that 524, and the saved file holds the same total.
        Assert.Equal(500 + orbs, PlayerDataManager.playerData.TotalFragments);
        game.Execute("click WatchToDouble");
        game.Wait(2);
        Assert.Equal(500 + 2 * orbs, PlayerDataManager.playerData.TotalFragments);
        Assert.Contains("\"TotalFragments\":" + (500 + 2 * orbs), File.ReadAllText(Path.Combine(Play.Folder("double"), "PlayerData.json")));

        game.Execute("click Play");
        game.Wait(6);
        DieOnAnEnemy(game);
        // The next run's death screen shows a countdown.
        Assert.Contains("Countdown", game.Screen());
    });

    [Fact]
    public void ACountdownLeftToRunOutCountsTheRun() => Isolated.Run(static () =>
    {
        Session game = Play.Running("countdown", 4);
        DieOnAnEnemy(game);
        // After 7 s with no click the countdown has run out and the run has ended on its own: game
        // over, the Run_over event and runNumber at 1.
        game.Wait(7);
        Assert.Contains("[GameOver]", game.Screen());
        Assert.Contains("Firebase: Run_over", Play.Printed.ToString());
        Assert.Equal(1, PlayerDataManager.playerData.runNumber);
    });

    [Fact]
    public void AnOrbReachingTheRunnerAfterDeathLeavesTheRunsOrbsAsBanked() => Isolated.Run(static () =>
    {
        Session game = Play.Running("late-orb", 4);
        DieOnAnEnemy(game);
        int orbs = MainLoop.Instance.FragmentsCollectedDuringRun;
        // An orb put 3 m ahead is pulled toward the dead runner. The run count and the bank must
        // stay as they were at death, so an orb that arrives late adds nothing.
        Play.Put(Config.Instance.Prefabs.prefab_Currency, 3, 1).GetComponent<Fragment>().playAttractToPlayerAnim();
        game.Wait(1);
        Assert.Equal(orbs, MainLoop.Instance.FragmentsCollectedDuringRun);
        Assert.Equal(500 + orbs, PlayerDataManager.playerData.TotalFragments);
    });
}
