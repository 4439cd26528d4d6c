/*
 * Checks that a kill at bhop speed adds a Bhop Speed line to the bonus list, highest first, only
 * from a minimum speed and only while enabled.
 */
using Xunit;
using static Tests.Session;

namespace Tests;

public class KillBonusTests
{
    [Fact]
    public void FastKillsGetABhopSpeedBonusAndTheListComesBackHighestFirst()
    {
        Load("[Momentum]", "SpeedGainPerHop = 0.375");
        // Three hops at a 0.375 gain reach 1.75 times the starting speed, shown as 1.8x.
        Hops(3);

        Assert.StartsWith("bonus: Bhop Speed 1.8x 2.00\nbonus: Melee 1.50\nt=", Run("kill melee"));
        Assert.StartsWith("bonus: Bhop Speed 1.8x 2.00\nbonus: Ranged 1.20\nt=", Run("kill ranged"));
    }

    [Fact]
    public void TheBonusStartsAtMinSpeedAndOnlyWhenEnabled()
    {
        Load();
        Hops(2);
        // At the default gain, two hops give only 1.08x, so no speed bonus is listed.
        Assert.StartsWith("bonus: Melee 1.50\nt=", Run("kill melee"));

        Load("[Momentum]", "SpeedGainPerHop = 0.25");
        Hops(2);
        Assert.StartsWith("bonus: Melee 1.50\nbonus: Bhop Speed 1.3x 1.11\nt=", Run("kill melee"));

        Load("[Momentum]", "SpeedGainPerHop = 0.25", "[Kill Bonus]", "Enabled = false");
        Hops(2);
        Assert.StartsWith("bonus: Melee 1.50\nt=", Run("kill melee"));
    }
}
