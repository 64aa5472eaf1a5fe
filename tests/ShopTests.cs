/*
 * Checks the shop. Buying an item the orbs cover takes its price from the 500 of a new save, logs
 * the purchase and equips the item with Ok, and a second Isolated.Run on the same folder shows
 * this kept across a restart. An item that costs more stays locked and flashes a not-enough-orbs
 * notice. After Back, the runner's jumps, magnet and mesh are as before.
 */
using UnityEngine;
using Xunit;

public class ShopTests
{
    [Fact]
    public void BuyingAnAffordableItemTakesItsPriceAndOkEquipsItAcrossARestart()
    {
        Play.Clean("buy");
        Isolated.Run(static () =>
        {
            Session game = Play.Start("buy");
            game.Wait(5);
            game.Execute("click Shop");
            game.Wait(1);
            game.Execute("click TrailsTab");
            game.Wait(0.5f);
            game.Execute("click Trail_Base_Red");
            Assert.Contains("Price \"400\"", game.Screen());
            game.Execute("click Trail_Base_Red/Unlock");
            // 500 minus the price of 400 leaves 100.
            Assert.Equal(100, PlayerDataManager.playerData.TotalFragments);
            Assert.Contains("Firebase: Item_purchase Item=Trail_Base_Red, Price=400", Play.Printed.ToString());
            game.Execute("click Trail_Base_Red/Ok");
            Assert.Equal("Trail_Base_Red", PlayerDataManager.playerData.Trails.CurrentSet);
            game.Execute("quit");
        });
        Isolated.Run(static () =>
        {
            Session game = Play.Start("buy");
            game.Wait(5);
            Assert.Contains("Orbs \"100\"", game.Screen());
            // After the restart, with this trail equipped, the bonus duration factor is 1.25.
            Assert.Equal(1.25f, Bonus.BonusDurationFactor);
            game.Execute("click Shop");
            game.Execute("click TrailsTab");
            game.Wait(0.5f);
            Assert.Contains("<Trail_Base_Red on>  Owned \"OWNED\"", game.Screen());
        });
    }

    [Fact]
    public void AnItemTheOrbsDoNotCoverStaysLockedAndBackDropsItsPreview() => Isolated.Run(static () =>
    {
        Play.Clean("locked");
        Session game = Play.Start("locked");
        game.Wait(5);
        // The mesh in use before the shop is kept to check that the locked item's preview is
        // dropped on Back.
        Mesh owned = MainLoop.Instance.PlayerMesh.sharedMesh;
        game.Execute("click Shop");
        game.Wait(1);
        game.Execute("click P1_L2");
        game.Execute("click P1_L2/Unlock");
        game.Wait(0.5f);
        Assert.Contains("NotEnoughOrbs \"NOT ENOUGH ORBS\"", game.Screen());
        Assert.Equal(500, PlayerDataManager.playerData.TotalFragments);
        Assert.DoesNotContain("P1_L2", PlayerDataManager.playerData.Skins.OwnedSets);
        // One second later the notice is gone.
        game.Wait(1);
        Assert.DoesNotContain("NOT ENOUGH ORBS", game.Screen());
        game.Execute("click Back");
        game.Execute("tap");
        game.Wait(2);
        // Three jumps and a magnet factor of 1 are the values the run must have without the locked
        // item.
        Assert.Equal(3, MainLoop.Instance.player.MaxNbOfJumps);
        Assert.Equal(1, FragmentMagnet.MagnetForceFactor);
        Assert.Equal(owned, MainLoop.Instance.PlayerMesh.sharedMesh);
    });
}
