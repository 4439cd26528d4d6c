/*
 * BepInEx entry point. Awake binds every config entry into the static fields that the rest of the
 * mod reads. It then creates a hidden, persistent object hosting BhopController and applies all
 * Harmony patches in the assembly. Finally, it counts how many game methods were actually patched
 * and logs an error if fewer than the five expected. Log and Folder are set before the controller
 * is added, because adding it runs its Awake at once, and the song loader reads both before its
 * first yield.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace HowToFishBhops;

[BepInPlugin(Guid, Name, Version)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// The same constant is also used as the Harmony instance ID.
    /// </summary>
    public const string Guid = "com.howtofish.bhops";
    public const string Name = "Bhops";
    public const string Version = "1.0.0";

    /// <summary>
    /// These stay null until Awake runs. Bhop, KillBonus and BhopController read them without null
    /// checks.
    /// </summary>
    public static ConfigEntry<bool> Enabled;
    public static ConfigEntry<float> SpeedGainPerHop;
    public static ConfigEntry<float> MaxSpeed;
    public static ConfigEntry<float> HopWindow;
    public static ConfigEntry<float> AirTurnSpeed;
    public static ConfigEntry<float> JumpBuffer;
    public static ConfigEntry<bool> AutoBhop;
    public static ConfigEntry<KeyCode> AutoBhopKey;
    public static ConfigEntry<float> AutoBhopGain;
    public static ConfigEntry<bool> SongEnabled;
    public static ConfigEntry<KeyCode> SongToggleKey;
    public static ConfigEntry<int> SongStartHops;
    public static ConfigEntry<float> SongVolume;
    public static ConfigEntry<float> SongFadeTime;
    public static ConfigEntry<bool> SongWithAutoBhop;
    public static ConfigEntry<bool> SongRestartEachStreak;
    public static ConfigEntry<bool> KillBonusEnabled;
    public static ConfigEntry<float> KillBonusMinSpeed;
    public static ConfigEntry<float> KillBonusMax;
    public static ConfigEntry<bool> ShowHud;

    public static Plugin Instance { get; private set; }
    public static ManualLogSource Log { get; private set; }
    public static string Folder { get; private set; }

    private void Awake()
    {
        Instance = this;
        Log = Logger;
        // This is the directory that holds the plugin DLL. The song loader searches it and its
        // "song" subfolder.
        Folder = Path.GetDirectoryName(Info.Location);

        Enabled = Config.Bind("Momentum", "Enabled", true,
            "Bunny hopping keeps and builds speed. Turn off to play with the normal movement.");
        // BepInEx clamps the value to the given range, so a configured 0.8 becomes 0.5.
        SpeedGainPerHop = Config.Bind("Momentum", "SpeedGainPerHop", 0.08f, new ConfigDescription(
            "Extra speed for every hop you land, as a fraction of sprint speed (0.08 = +8% of sprint speed per hop).",
            new AcceptableValueRange<float>(0f, 0.5f)));
        // The minimum of 1 keeps MaxSpeed - 1 in KillBonus from going negative, and that code also
        // floors it at 0.01.
        MaxSpeed = Config.Bind("Momentum", "MaxSpeed", 2.5f, new ConfigDescription(
            "Top bhop speed, as a multiple of sprint speed.",
            new AcceptableValueRange<float>(1f, 10f)));
        HopWindow = Config.Bind("Momentum", "HopWindow", 0.12f, new ConfigDescription(
            "Seconds you can stay on the ground after landing and still keep your chain. Smaller = harder.",
            new AcceptableValueRange<float>(0.02f, 0.5f)));
        JumpBuffer = Config.Bind("Momentum", "JumpBuffer", 0.1f, new ConfigDescription(
            "Press jump up to this many seconds before you land and you'll hop the moment you touch the ground. 0 = off (hardcore).",
            new AcceptableValueRange<float>(0f, 0.3f)));
        // Bhop converts this to radians and multiplies it by the fixed timestep. At a 0.02 s step,
        // the default turns at most 5.4 degrees per physics step.
        AirTurnSpeed = Config.Bind("Momentum", "AirTurnSpeed", 270f, new ConfigDescription(
            "How fast (degrees per second) you can steer your momentum in the air.",
            new AcceptableValueRange<float>(0f, 2000f)));

        AutoBhop = Config.Bind("Auto Bhop", "AutoBhop", false,
            "Hold jump to hop automatically every time you touch the ground.");
        AutoBhopKey = Config.Bind("Auto Bhop", "ToggleKey", KeyCode.F10,
            "Turns auto bhop on / off in game.");
        // At 0.5 with the default gain, an auto hop adds 4% of sprint speed instead of 8%.
        AutoBhopGain = Config.Bind("Auto Bhop", "AutoBhopSpeedGain", 1f, new ConfigDescription(
            "Multiplier on SpeedGainPerHop for automatic hops (1 = same as perfect manual hops, 0.5 = half).",
            new AcceptableValueRange<float>(0f, 1f)));

        SongEnabled = Config.Bind("Song", "Enabled", true,
            "Play the song while you keep a bhop chain going. Put an .mp3, .ogg or .wav next to HowToFishBhops.dll to use your own.");
        SongToggleKey = Config.Bind("Song", "ToggleKey", KeyCode.Minus,
            "Turns the song on / off in game.");
        SongStartHops = Config.Bind("Song", "StartAfterHops", 3, new ConfigDescription(
            "Hops in a row you have to land before the song starts.",
            new AcceptableValueRange<int>(1, 50)));
        SongVolume = Config.Bind("Song", "Volume", 0.6f, new ConfigDescription(
            "Song volume.",
            new AcceptableValueRange<float>(0f, 1f)));
        // Update treats 0 as 0.01 s.
        SongFadeTime = Config.Bind("Song", "FadeOutTime", 0.75f, new ConfigDescription(
            "Seconds the song takes to fade out after you lose your chain.",
            new AcceptableValueRange<float>(0f, 5f)));
        SongWithAutoBhop = Config.Bind("Song", "PlayWithAutoBhop", true,
            "Auto bhop chains also play the song.");
        SongRestartEachStreak = Config.Bind("Song", "RestartEachStreak", false,
            "Start the song from the beginning every new chain (otherwise it carries on where it left off).");

        KillBonusEnabled = Config.Bind("Kill Bonus", "Enabled", true,
            "Killing a creature while bhopping fast adds a \"Bhop Speed\" kill score bonus, so it sells for more.");
        KillBonusMinSpeed = Config.Bind("Kill Bonus", "MinSpeed", 1.25f, new ConfigDescription(
            "How fast you need to be going (multiple of sprint speed) to get the bonus.",
            new AcceptableValueRange<float>(1f, 10f)));
        // Worth is 1 + MaxBonus * t squared, where t is the position between 1x and MaxSpeed. At
        // the 1.25x minimum with defaults, t = 0.25 / 1.5, giving a worth of about 1.11.
        KillBonusMax = Config.Bind("Kill Bonus", "MaxBonus", 4f, new ConfigDescription(
            "Extra worth at top bhop speed (4 = sells for 5x, 2 = 3x). Ramps up the faster you go, so halfway to top speed is about 2x. Stacks with the game's other kill bonuses.",
            new AcceptableValueRange<float>(0f, 10f)));

        ShowHud = Config.Bind("HUD", "ShowSpeed", true,
            "Show your hop count and speed while bhopping.");

        // AddComponent runs BhopController.Awake immediately, which is why this comes after Log
        // and Folder are set.
        GameObject host = new GameObject("HowToFishBhops");
        DontDestroyOnLoad(host);
        host.hideFlags = HideFlags.HideAndDontSave;
        host.AddComponent<BhopController>();

        Harmony harmony = new Harmony(Guid);
        // This applies the attribute-driven patches in Bhop and KillBonus.
        harmony.PatchAll(typeof(Plugin).Assembly);

        // Each patched method counts once, so Move's prefix and postfix count as one. GroundCheck,
        // Jump, Move and the two kill-bonus methods make five.
        int patched = 0;
        foreach (System.Reflection.MethodBase m in harmony.GetPatchedMethods())
        {
            patched++;
        }

        // A shortfall is only logged, and the plugin still finishes loading with whatever patches
        // did apply.
        if (patched < 5)
        {
            Log.LogError($"Only {patched} of 5 game methods got patched - some features won't work. The game probably updated.");
        }

        Log.LogInfo($"{Name} {Version} loaded ({patched} methods patched)");
    }
}
