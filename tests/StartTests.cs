/*
 * Checks the game's start: resolution downscaling in GameConfig, a new save that opens on the main
 * menu with 500 orbs and no score, the menu tap's jump, and a saved profile that is loaded at
 * start and written again on quit.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void DownScalingDividesTheScreenResolution() => Isolated.Run(static () =>
    {
        var config = ScriptableObject.CreateInstance<GameConfig>();
        config.resolutionDownScaling = GameConfig.DownScalingType.ByOneAndAHalf;
        config.Initialize();
        // Dividing by one and a half gives 1280 by 720 here, which means the screen was 1920 by
        // 1080 before. Initialize also turns off Unity's logger.
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Assert.False(Debug.unityLogger.logEnabled);
    });

    [Fact]
    public void ANewSaveStartsOnTheMainMenuWithFiveHundredOrbs() => Isolated.Run(static () =>
    {
        Play.Clean("new");
        Session game = Play.Start("new");
        game.Wait(5);
        string screen = game.Screen();
        Assert.Contains("[MainMenu] Title \"MAIN MENU\"  Orbs \"500\"", screen);
        Assert.Contains("[TapPanel] Hint \"TAP TO PLAY\"", screen);
        Assert.DoesNotContain("Score", screen);
        // A new save runs on config index 2.
        Assert.Equal(2, GameLoader.CurrentConfigIndex);
        Assert.Empty(Engine.Errors);
    });

    [Fact]
    public void TheMenuTapJumpsTheRunnerOffTheMenuPlatform() => Isolated.Run(static () =>
    {
        Play.Clean("menu-jump");
        Session game = Play.Start("menu-jump");
        game.Wait(5);
        float top = MainLoop.Instance.player.transform.position.y;
        game.Execute("tap");
        // The tap raises the runner at once, before any frame passes.
        Assert.True(MainLoop.Instance.player.transform.position.y > top);
    });

    [Fact]
    public void ASavedProfileIsLoadedAndQuittingSavesIt() => Isolated.Run(static () =>
    {
        Play.Profile("saved", p => { p.TotalFragments = 1234; p.HighScore = 321; });
        Session game = Play.Start("saved");
        game.Wait(5);
        Assert.Contains("Orbs \"1,234\"", game.Screen());
        Assert.Contains("Score \"321\"", game.Screen());
        game.Execute("quit");
        // On quit, the saved file holds a DateTimeQuitApplication value that starts with a minus
        // sign.
        Assert.Contains("DateTimeQuitApplication\":-", File.ReadAllText(Path.Combine(Play.Folder("saved"), "PlayerData.json")));
    });
}
