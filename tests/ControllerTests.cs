/*
 * Tests the bhop song, the F10 and Minus hotkeys and the HUD line against a real WAV written to
 * Folder. The song starts on the third hop, fades to a pause within a second after the chain ends,
 * and resumes or restarts on the next chain. Hotkeys flip settings with a toast unless chat is
 * open, and the HUD colour follows the speed multiple. xUnit makes a new instance for each test
 * and disposes it afterwards, so Dispose removes any song files a test leaves behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using HowToFishBhops;
using Xunit;
using static Tests.Session;

namespace Tests;

/// <summary>The song, the hotkeys and the HUD.</summary>
public class ControllerTests : IDisposable
{
    private static readonly string Song = Path.Combine(Folder, "beat.wav");
    private static readonly string SongFolder = Path.Combine(Folder, "song");

    public void Dispose()
    {
        File.Delete(Song);
        if (Directory.Exists(SongFolder))
        {
            Directory.Delete(SongFolder, true);
        }
    }

    /// <summary>A WAV of silence, 8 kHz, 8 bit, mono.</summary>
    private static void WriteSong(string path, int seconds)
    {
        using BinaryWriter wav = new(File.Create(path));
        // The header sizes follow from the data: the RIFF size is 36 header bytes plus 8000 data
        // bytes a second, and the fmt chunk gives 8000 bytes a second. The WAV stub therefore
        // reads 16000 / 8000 = 2 seconds for a two-second song, which matches the logged "(2s)".
        wav.Write(Encoding.ASCII.GetBytes("RIFF"));
        wav.Write(36 + 8000 * seconds);
        wav.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        wav.Write(16);
        wav.Write((short)1);
        wav.Write((short)1);
        wav.Write(8000);
        wav.Write(8000);
        wav.Write((short)1);
        wav.Write((short)8);
        wav.Write(Encoding.ASCII.GetBytes("data"));
        wav.Write(8000 * seconds);
        wav.Write(new byte[8000 * seconds]);
    }

    private static string OneMoreHop() => Run("wait 0.9", "press", "wait 0.08");

    [Fact]
    public void TheSongPlaysFromTheThirdHopAndFadesOutToAPauseAfterTheChain()
    {
        WriteSong(Song, 2);
        Load();
        Assert.Contains("[Info:Bhops] Bhop song: beat.wav (2s)", Log);

        Hops(2);
        Assert.DoesNotContain("[Audio] Play", Log);
        OneMoreHop();
        Assert.Contains("[Audio] Play beat", Log);
        Run("wait 1.2");
        Assert.Equal(0, Bhop.Chain);
        // The chain has ended but the fade is still running, so no pause has been logged yet.
        Assert.DoesNotContain("[Audio] Pause", Log);
        Run("wait 1");
        Assert.Contains("[Audio] Pause beat (volume 0.00)", Log);
    }

    [Fact]
    public void TheNextChainResumesTheSongOrRestartsItAndAutoChainsCanStaySilent()
    {
        WriteSong(Song, 2);
        Load();
        Hops(3);
        Run("wait 2.5");
        Hops(3);
        Assert.Contains("[Audio] UnPause beat", Log);

        Load("[Song]", "RestartEachStreak = true");
        Hops(3);
        Run("wait 2.5");
        Hops(3);
        Assert.DoesNotContain("UnPause", Log);
        // With RestartEachStreak set, both chains log Play and neither logs UnPause.
        Assert.Equal(2, Log.Split("[Audio] Play beat").Length - 1);

        Load("[Auto Bhop]", "AutoBhop = true", "[Song]", "PlayWithAutoBhop = false");
        Run("move 0 1", "hold", "wait 3.1");
        Assert.Equal(4, Bhop.Chain);
        Assert.DoesNotContain("[Audio] Play", Log);
    }

    [Fact]
    public void AnUnreadableSongIsLoggedAsAnError()
    {
        Directory.CreateDirectory(SongFolder);
        File.WriteAllText(Path.Combine(SongFolder, "broken.ogg"), "not a song");

        Load();

        Assert.Contains("[Error:Bhops] Couldn't load song broken.ogg: ", Log);
        Hops(3);
        Assert.DoesNotContain("[Audio]", Log);
    }

    [Fact]
    public void HotkeysFlipAutoBhopAndTheSongWithAToastButNotWhileTyping()
    {
        WriteSong(Song, 2);
        Load("[Song]", "Enabled = false");

        Assert.Contains("label: <color=#7fe0ff>Auto bhop ON (hold jump)</color>", Run("key F10"));
        Assert.Contains("AutoBhop = True", File.ReadAllLines(ConfigPath));
        Assert.DoesNotContain("label:", Run("wait 2"));
        // With chat open neither hotkey acts, so both settings keep their values.
        Assert.DoesNotContain("label:", Run("chat on", "key F10", "key Minus"));
        Assert.True(Plugin.AutoBhop.Value);
        Assert.False(Plugin.SongEnabled.Value);

        Run("chat off");
        Hops(3);
        Assert.DoesNotContain("[Audio] Play", Log);
        Assert.Contains("Bhop song ON", Run("key Minus"));
        Assert.Contains("[Audio] Play beat", Log);
    }

    [Fact]
    public void TheHudShowsTheChainFromTheSecondHop()
    {
        Load();
        Assert.DoesNotContain("label:", Hops(1));

        // 1.08x is 6.48 over the starting 6.00, shown to one decimal as 6.5 m/s.
        Assert.Contains("label: <color=#ffffff>x2 hops  ·  6.5 m/s  (1.08x)</color>\n", OneMoreHop());

        Load("[HUD]", "ShowSpeed = false");
        Assert.DoesNotContain("label:", Hops(3));
    }

    [Fact]
    public void TheHudTurnsYellowFromOneAndAHalfAndRedAtTopSpeedWithTheKillWorth()
    {
        Load("[Momentum]", "SpeedGainPerHop = 0.5", "MaxSpeed = 2");

        // With a gain of 0.5 and a cap of 2, two hops give 9.0 m/s (1.50x, the yellow step), and
        // the third hop reaches the 2.00x cap and turns red.
        Assert.Contains("<color=#ffd84a>x2 hops  ·  9.0 m/s  (1.50x)</color>  <color=#9fff7a>kills $2.00x</color>", Hops(2));
        Assert.Contains("<color=#ff6a6a>x3 hops  ·  12.0 m/s  (2.00x)</color>  <color=#9fff7a>kills $5.00x</color>", OneMoreHop());
    }
}
