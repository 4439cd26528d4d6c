using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using HowToFishBhops;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>Loads the plugin as the example does, and runs the example's commands.</summary>
public static class Session
{
    public static readonly string Folder = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
    public static readonly string ConfigPath = Path.Combine(Folder, "config", Plugin.Guid + ".cfg");
    private static StringWriter _log;

    /// <summary>What the plugin logged and the audio printed since the load.</summary>
    public static string Log => _log.ToString();

    /// <summary>A new scene and a fresh load, with these lines as the config file.</summary>
    public static void Load(params string[] config)
    {
        // The loader loads a plugin once per process: the earlier load's patches go first.
        new Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
        File.WriteAllLines(ConfigPath, config);
        _log = new StringWriter();
        Console.SetOut(_log);
        Host.Load();
        // The last test's chain and jump presses are over before this one starts.
        Bhop.Break();
        Run("wait 0.2");
    }

    public static string Run(params string[] commands) => string.Concat(commands.Select(Host.Do));

    /// <summary>Runs forward, jumps, then presses jump 0.08 s before each landing: one hop a second.</summary>
    public static string Hops(int hops) =>
        Run("move 0 1", "wait 0.5", "press") + string.Concat(Enumerable.Range(1, hops - 1).Select(_ => Run("wait 0.9", "press", "wait 0.08")));
}
