/*
 * Covers orbs (Fragment) and bonuses during a run: an orb in the runner's path is collected and
 * shown on the orbs meter, a magnet reaches an orb out of reach, invincibility ends on time, an
 * unlock notice stays up while more orbs arrive, and a pattern prefab fills in its orbs. Objects
 * are placed relative to the runner with Play.Put. Results are read from the Fragment flags,
 * MainLoop's run count and the screen text.
 */
using UnityEngine;
using Xunit;

public class OrbTests
{
    [Fact]
    public void RunningThroughAnOrbCountsItOnTheOrbsMeter() => Isolated.Run(static () =>
    {
        Session game = Play.Running("orb", 3);
        Fragment orb = Play.Put(Config.Instance.Prefabs.prefab_Currency, 5, 1).GetComponent<Fragment>();
        int before = MainLoop.Instance.FragmentsCollectedDuringRun;
        game.Wait(1);
        Assert.True(orb.hasBeenHit);
        int now = MainLoop.Instance.FragmentsCollectedDuringRun;
        Assert.True(now > before);
        Assert.Contains("[OrbsMeter] Orbs \"" + now + "\"", game.Screen());
    });

    [Fact]
    public void AMagnetBonusPullsInAnOrbOutOfReach() => Isolated.Run(static () =>
    {
        Session game = Play.Running("magnet", 3);
        // Both orbs sit 12 m ahead and 6 m up. The first staying unhit shows this spot is out of
        // the runner's reach without help.
        Fragment high = Play.Put(Config.Instance.Prefabs.prefab_Currency, 12, 6).GetComponent<Fragment>();
        Fragment higher = Play.Put(Config.Instance.Prefabs.prefab_Currency, 12, 6).GetComponent<Fragment>();
        game.Wait(1.5f);
        Assert.False(high.hasBeenHit);
        Play.Put(Config.Instance.Prefabs.prefab_Bonus2, 3, 1);
        // The second orb is moved back to the same offset from the runner's new position, so being
        // hit can only come from the magnet bonus placed just before.
        higher.transform.position = MainLoop.Instance.player.transform.position + new Vector3(12, 6, 0);
        game.Wait(1.5f);
        Assert.Equal(Bonus.BonusType.Magnet, Bonus.currentBonusInProgress);
        Assert.True(higher.hasBeenHit);
    });

    [Fact]
    public void InvincibilityEndsAfterItsDuration() => Isolated.Run(static () =>
    {
        Session game = Play.Running("invincible", 3);
        Play.Put(Config.Instance.Prefabs.prefab_Bonus1, 3, 1);
        game.Wait(1);
        Assert.True(GameLoader.CurrentGameConfig.GodMode);
        // Eight rounds of a 0.3 hold and a 0.7 s wait, with the runner still running after each
        // one. GodMode is still on at the end and off 1.5 s later.
        for (int i = 0; i < 8; i++)
        {
            game.Execute("hold 0.3");
            game.Wait(0.7f);
            Assert.True(MainLoop.Instance.IsPlayerRunning);
        }
        Assert.True(GameLoader.CurrentGameConfig.GodMode);
        game.Wait(1.5f);
        Assert.False(GameLoader.CurrentGameConfig.GodMode);
        Assert.NotEqual(Bonus.BonusType.Invincibility, Bonus.currentBonusInProgress);
    });

    [Fact]
    public void AnUnlockNoticeStaysItsTimeWhileMoreOrbsComeIn() => Isolated.Run(static () =>
    {
        Play.Veteran("unlock");
        Session game = Play.Start("unlock");
        // No orbs in the level: the first of the two put here unlocks a trail, the second follows it.
        GameLoader.CurrentGameConfig.starsEnabled = false;
        game.Wait(4);
        game.Execute("tap");
        game.Wait(2);
        Play.Put(Config.Instance.Prefabs.prefab_Currency, 2, 1);
        Play.Put(Config.Instance.Prefabs.prefab_Currency, 3, 1);
        // Hint plays until the notice shows. 1.7 s later it is still on screen with both orbs
        // counted, so the second orb did not cut it short.
        Play.Hint(game, "NEW TRAIL UNLOCKED!");
        game.Wait(1.7f);
        Assert.Contains("NEW TRAIL UNLOCKED!", game.Screen());
        Assert.Equal(2, MainLoop.Instance.FragmentsCollectedDuringRun);
    });

    [Fact]
    public void APatternPlacesAnOrbForEachOfItsCharacters() => Isolated.Run(static () =>
    {
        // The pattern is put 30 m above the runner, out of the run's way, and built once. One
        // frame later it holds 8 Fragment children, the count this test expects for LineOfOrbs.
        Session game = Play.Running("pattern", 1);
        GameObject line = Config.Instance.Prefabs.prefabs_fragPatterns.Find(p => p.name == "LineOfOrbs");
        FragPattern pattern = Play.Put(line, 0, 30).GetComponent<FragPattern>();
        pattern.buildIt(false);
        game.Frames(1);
        Assert.Equal(8, pattern.GetComponentsInChildren<Fragment>().Length);
    });
}
