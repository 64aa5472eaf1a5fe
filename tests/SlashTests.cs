/*
 * Checks slashing. A swipe across an enemy slices it, pays out its orbs and is later removed, and
 * a swipe beside it leaves it whole. Each debris piece vanishes on its own timer. Enemies come
 * from Play.EnemyAhead, and swipes are aimed at their screen points from Play.OnScreen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class SlashTests
{
    [Fact]
    public void ASwipeAcrossAnEnemySlicesItAndItsOrbsReachTheRun() => Isolated.Run(static () =>
    {
        Session game = Play.Running("slash", 3);
        Enemy enemy = Play.EnemyAhead(12);
        string name = enemy.name;
        int orbs = MainLoop.Instance.FragmentsCollectedDuringRun;
        Vector3 at = Play.OnScreen(enemy);
        game.Execute($"swipe {at.x} {at.y + 200} {at.x} {at.y - 200}");
        game.Wait(0.6f);
        // 0.6 s after the swipe, the slash layer's weight is back to 0.
        Assert.Equal(0f, MainLoop.Instance.player.GetComponent<Animator>().GetLayerWeight(1));
        game.Wait(0.4f);
        // A second after the swipe, at least 14 more orbs are counted, the analytics holds one
        // enemy, and a heavy impact haptic was printed.
        Assert.True(MainLoop.Instance.FragmentsCollectedDuringRun >= orbs + 14);
        Assert.Equal(1, AnalyticsManager.Instance.enemyCount);
        Assert.Contains("Haptic: HeavyImpact", Play.Printed.ToString());
        game.Wait(8);
        Assert.DoesNotContain(Object.FindObjectsOfType<Enemy>(), e => e.name == name);
        Assert.Empty(Engine.Errors);
    });

    [Fact]
    public void ASwipeThatMissesLeavesTheEnemy() => Isolated.Run(static () =>
    {
        Session game = Play.Running("miss", 3);
        Enemy enemy = Play.EnemyAhead(12);
        Vector3 at = Play.OnScreen(enemy);
        // This swipe runs from 350 px to 250 px above the enemy while moving sideways, so it never
        // crosses it.
        game.Execute($"swipe {at.x} {at.y + 350} {at.x + 300} {at.y + 250}");
        Assert.True(enemy);
        Assert.False(enemy.isDebris);
    });

    [Fact]
    public void EachDebrisPieceShrinksAwayOnItsOwnTimer() => Isolated.Run(static () =>
    {
        Session game = Play.Running("debris", 3);
        Enemy first = Play.EnemyAhead(30), second = Play.EnemyAhead(40);
        // Random gets the same seed before each SetAsDebris, so both enemies get the same random
        // draws, and the first is set twice. Both must still be gone after 9 s.
        Random.InitState(7);
        first.SetAsDebris();
        Random.InitState(7);
        second.SetAsDebris();
        first.SetAsDebris();
        game.Wait(9);
        Assert.False(first);
        Assert.False(second);
    });
}
