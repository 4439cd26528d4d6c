/*
 * Checks the plugin's load: patched methods logged, the default config file written, file values
 * read and clamped, and momentum switched off.
 */
using System.IO;
using System.Linq;
using HowToFishBhops;
using Xunit;
using static Tests.Session;

namespace Tests;

public class PluginTests
{
    [Fact]
    public void LoadPatchesTheGameAndWritesTheSettings()
    {
        Load();

        Assert.Contains("[Info:Bhops] Bhops 1.0.0 loaded (5 methods patched)", Log);
        Assert.DoesNotContain("[Error", Log);
        Assert.Contains("[Warning:Bhops] No song found.", Log);
        string[] lines = File.ReadAllLines(ConfigPath);
        Assert.Equal(20, lines.Count(l => !l.StartsWith('#') && l.Contains(" = ")));
        Assert.Contains("## Top bhop speed, as a multiple of sprint speed.", lines);
    }

    [Fact]
    public void SettingsFromTheFileAreReadAndClamped()
    {
        // MaxSpeed 40 is clamped to its top of 10 and written back, and the unreadable
        // StartAfterHops keeps its default of 3.
        Load("[Momentum]", "SpeedGainPerHop = 0.25", "MaxSpeed = 40", "[Song]", "StartAfterHops = x");

        Assert.Equal(0.25f, Plugin.SpeedGainPerHop.Value);
        Assert.Equal(10f, Plugin.MaxSpeed.Value);
        Assert.Equal(3, Plugin.SongStartHops.Value);
        Assert.Contains("MaxSpeed = 10", File.ReadAllLines(ConfigPath));
        // 7.50 is the starting 6.00 plus one gain of 0.25 times 6.00.
        Assert.Contains("chain=2 speed=7.50", Hops(2));
    }

    [Fact]
    public void MomentumOffGivesPlainMovement()
    {
        Load("[Momentum]", "Enabled = false");

        string output = Hops(3);
        Assert.Contains("chain=0 speed=6.00 air", output);
        // The pattern catches any chain above 0 and any printed speed from 6.1 up to 9.x.
        Assert.DoesNotMatch("chain=[1-9]|speed=([7-9]|6[.][1-9])", output);
    }
}
