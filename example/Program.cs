// The host's part: sets up the stand-in game, loads the plugin the way the loader does, and runs
// frames driven by the commands typed on standard input, one a line.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using HowToFishBhops;
using UnityEngine;

Host.Load();
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.Write(Host.Do(line));
}

public static class Host
{
    public static Player Player { get; private set; }

    /// <summary>A new scene, then the plugin added to a GameObject as the loader does: Awake runs.</summary>
    public static void Load()
    {
        Player = GameInfo.LoadScene();
        new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    /// <summary>Runs one command and gives back what it prints: the status line, the labels, the bonuses.</summary>
    public static string Do(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        StringBuilder output = new();
        switch (words.FirstOrDefault())
        {
            case "move":
                Player.Movement.Input = new Vector2(Number(words[1]), Number(words[2]));
                break;
            case "press":
                Jump.Press();
                Engine.Frame();
                Jump.Release();
                break;
            case "hold":
                Jump.Press();
                break;
            case "release":
                Jump.Release();
                break;
            case "key":
                Input.Press(Enum.Parse<KeyCode>(words[1]));
                Engine.Frame();
                break;
            case "wait":
                Engine.Run(Number(words[1]));
                break;
            case "wall":
                Rigidbody rig = Player.gameObject.GetComponent<Rigidbody>();
                rig.linearVelocity = new Vector3(0f, rig.linearVelocity.y, 0f);
                Engine.Frame();
                break;
            case "block":
                Player.BlockInputs = words[1] == "on";
                break;
            case "chat":
                ChatManager.IsTyping = words[1] == "on";
                break;
            case "kill":
                foreach (Bonus bonus in words[1] == "melee" ? KillScoreCalculator.GetMeleeBonuses() : KillScoreCalculator.GetRangedBonuses())
                {
                    output.AppendLine(FormattableString.Invariant($"bonus: {bonus.Name} {bonus.Worth:0.00}"));
                }
                break;
            default:
                return "commands: move X Z, press, hold, release, key NAME, wait S, wall, block on|off, chat on|off, kill melee|ranged\n";
        }
        output.AppendLine(FormattableString.Invariant(
            $"t={Time.time:0.00} chain={Bhop.Chain} speed={Bhop.CurrentSpeed:0.00} {(Player.Movement.Grounded ? "ground" : "air")}"));
        foreach (string label in GUI.Labels)
        {
            output.AppendLine("label: " + label);
        }
        return output.ToString();
    }

    private static UnityEngine.InputSystem.InputAction Jump => GameInfo.Input.actions["PlayerJump"];

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}
