/*
 * Checks that the options toggles are saved in the profile and silence their output. With sound
 * off, the Back click prints a haptic but no audio, and with vibration off it prints audio but no
 * haptic. The sound test runs the game twice in separate Isolated.Run calls on one folder, so the
 * second start reads what the first wrote on quit.
 */
using Xunit;

public class OptionsTests
{
    [Fact]
    public void SoundOffIsSavedAndSilencesTheSoundsAcrossARestart()
    {
        Play.Clean("sound");
        Isolated.Run(static () =>
        {
            Session game = Play.Start("sound");
            game.Wait(5);
            game.Execute("click Options");
            game.Wait(1);
            game.Execute("click SoundOff");
            // Clearing the log here leaves only what the Back click prints.
            Play.Printed.GetStringBuilder().Clear();
            game.Execute("click Back");
            game.Wait(1);
            Assert.Contains("Haptic: Selection", Play.Printed.ToString());
            Assert.DoesNotContain("Audio:", Play.Printed.ToString());
            game.Execute("quit");
        });
        Isolated.Run(static () =>
        {
            Session game = Play.Start("sound");
            game.Wait(5);
            // Only the Sound layer is off after the restart, so music is still printed while
            // nav_transition is not.
            Assert.False(PlayerDataManager.playerData.AudioLayerToggle[LaserSharpAudioController.EAudioLayer.Sound]);
            Assert.Contains("Audio: Music", Play.Printed.ToString());
            Assert.DoesNotContain("Audio: nav_transition", Play.Printed.ToString());
            game.Execute("click Options");
            game.Wait(1);
            Assert.Contains("<SoundOff on>", game.Screen());
        });
    }

    [Fact]
    public void VibrationOffStopsTheHaptics() => Isolated.Run(static () =>
    {
        Play.Clean("vibration");
        Session game = Play.Start("vibration");
        game.Wait(5);
        game.Execute("click Options");
        game.Wait(1);
        game.Execute("click VibrationOff");
        Assert.False(PlayerDataManager.playerData.IsVibrationOn);
        // Clearing the log here means the checks below see only the Back click's output.
        Play.Printed.GetStringBuilder().Clear();
        game.Execute("click Back");
        game.Wait(1);
        Assert.Contains("Audio: nav_transition", Play.Printed.ToString());
        Assert.DoesNotContain("Haptic:", Play.Printed.ToString());
    });
}
