/*
 * Checks the bhop chain through scripted input: each hop in a row adds one to Bhop.Chain and 0.48
 * to a speed that starts at 6.00, while staying on the ground, having no move input, hitting a
 * wall, having control taken or having no local player stops the gain or ends the chain.
 */
using System;
using HowToFishBhops;
using UnityEngine;
using Xunit;
using static Tests.Session;

namespace Tests;

public class BhopTests
{
    [Fact]
    public void HopsInARowChainAndBuildSpeedUntilTheGroundEndsIt()
    {
        Load();

        string output = Hops(4);

        Assert.Contains("chain=1 speed=6.00", output);
        Assert.Contains("chain=2 speed=6.48", output);
        Assert.Contains("chain=3 speed=6.96", output);
        Assert.Contains("chain=4 speed=7.44", output);
        Assert.Contains("chain=0 speed=6.00 ground", Run("wait 1.2"));
    }

    [Fact]
    public void GainNeedsMoveInputAndStopsAtTheCapAndASecondJumpOnOneTakeoffIsNotCounted()
    {
        Load("[Momentum]", "MaxSpeed = 1.1");

        Hops(2);
        // With no move input the third hop still counts, but the speed stays at 6.48; the next hop
        // would reach 6.96 but stops at MaxSpeed 1.1 times 6.00, which is 6.60.
        Assert.Contains("chain=3 speed=6.48", Run("move 0 0", "wait 0.9", "press", "wait 0.08"));
        Assert.Contains("chain=4 speed=6.60", Run("move 0 1", "wait 0.9", "press", "wait 0.08"));
        // A second Jump before landing leaves the chain at 4.
        Host.Player.Movement.Jump();
        Assert.Equal(4, Bhop.Chain);
    }

    [Fact]
    public void AutoBhopHopsWhileJumpIsHeldWithItsOwnGain()
    {
        Load("[Auto Bhop]", "AutoBhop = true", "AutoBhopSpeedGain = 0.5");

        Assert.Contains("<color=#7fe0ff>(auto)</color>", Run("move 0 1", "wait 0.5", "hold", "wait 2.1"));
        Assert.Equal(3, Bhop.Chain);
        Assert.True(Bhop.ChainIsAuto);
        Assert.Equal(6.48f, Bhop.Speed, 0.001f);
    }

    [Fact]
    public void TheChainSpeedTurnsAtTheAirTurnSpeedAndAWallDropsIt()
    {
        Load();
        Hops(2);

        Run("move 1 0", "wait 0.1");

        Vector3 velocity = Host.Player.gameObject.GetComponent<Rigidbody>().linearVelocity;
        // A tenth of a second of sideways input turns the velocity 27 degrees and keeps its size
        // at 6.48.
        Assert.Equal(27f, MathF.Atan2(velocity.x, velocity.z) / Mathf.Deg2Rad, 0.01f);
        Assert.Equal(6.48f, new Vector3(velocity.x, 0f, velocity.z).magnitude, 0.001f);
        Assert.Contains("chain=2 speed=6.00", Run("wall"));
        Assert.Equal(0f, Bhop.Speed);
    }

    [Fact]
    public void TakenControlOrNoLocalPlayerEndsTheChain()
    {
        Load();
        Hops(2);
        Assert.Contains("chain=0", Run("block on", "wait 0.02"));

        // Load starts the session over, so the second half begins from an empty chain.
        Load();
        Hops(2);
        Player.LocalPlayer = null;
        Run("wait 0.02");
        Assert.Equal(0, Bhop.Chain);
    }
}
