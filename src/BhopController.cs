/*
 * Plays a looping song while a bhop chain is going, handles the hotkeys, and draws the HUD and
 * toast messages. Awake creates a silent AudioSource and starts a coroutine that loads the first
 * audio file it finds. Bhop's Jump postfix calls OnHop, which sets _wantSong, and chain breaks
 * call OnChainBroken, which clears it. Update then fades the volume toward full or zero and pauses
 * the source once it is silent, so a later hop can resume it. OnGUI reads Bhop's static speed
 * values and KillBonus.CurrentWorth each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Networking;

namespace HowToFishBhops;

/// <summary>
/// Plays a song while you're chaining bhops, handles the keybinds, and draws the HUD. The song file
/// is loaded asynchronously and played when it's ready.
/// </summary>
public class BhopController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. The static OnHop and OnChainBroken reach the controller through it and do
    /// nothing until it exists.
    /// </summary>
    private static BhopController _instance;

    private AudioSource _src;
    private AudioClip _clip;
    private bool _wantSong;
    /// <summary>
    /// Starts true so the first song start plays from the top. After that, OnChainBroken sets it
    /// again only when RestartEachStreak is on.
    /// </summary>
    private bool _restartNext = true;
    private string _toast;
    private float _toastUntil;
    private GUIStyle _hud;
    private GUIStyle _toastStyle;
    /// <summary>
    /// Set when Update pauses the faded-out source. StartSong reads it to choose between UnPause
    /// and a full restart.
    /// </summary>
    private bool _paused;

    private void Awake()
    {
        _instance = this;
        _src = gameObject.AddComponent<AudioSource>();
        _src.playOnAwake = false;
        _src.loop = true;
        _src.spatialBlend = 0f;
        _src.volume = 0f;
        // The song keeps playing even while AudioListener.pause is set.
        _src.ignoreListenerPause = true;
        StartCoroutine(LoadSong());
    }

    private IEnumerator LoadSong()
    {
        string[] exts = { ".mp3", ".ogg", ".wav" };
        // Look next to the plugin and in a "song" subfolder.
        IEnumerable<string> folders = new[] { Plugin.Folder, Path.Combine(Plugin.Folder, "song") }
            .Where(Directory.Exists);
        // Both folders' files are pooled and sorted by full path, and only the first one with a
        // matching extension is used.
        string path = folders
            .SelectMany(Directory.GetFiles)
            .Where(f => exts.Contains(Path.GetExtension(f).ToLowerInvariant()))
            .OrderBy(f => f)
            .FirstOrDefault();

        // With no file, _clip stays null, so OnHop returns early and Update skips the fading.
        if (path == null)
        {
            Plugin.Log.LogWarning("No song found. Put an .mp3, .ogg or .wav next to HowToFishBhops.dll to have one play while you bhop.");
            yield break;
        }

        // Only the three listed extensions reach this point, so the default arm handles .wav.
        AudioType type = Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".mp3" => AudioType.MPEG,
            ".ogg" => AudioType.OGGVORBIS,
            _ => AudioType.WAV,
        };

        // Backslashes are turned into forward slashes so a Windows path forms a valid file URI.
        using (var req = UnityWebRequestMultimedia.GetAudioClip("file:///" + path.Replace('\\', '/'), type))
        {
            yield return req.SendWebRequest();
            if (req.result != UnityWebRequest.Result.Success)
            {
                Plugin.Log.LogError($"Couldn't load song {Path.GetFileName(path)}: {req.error}");
                yield break;
            }
            _clip = DownloadHandlerAudioClip.GetContent(req);
        }
        // Only a clip that actually decoded is attached to the source. If decoding failed, the
        // source keeps no clip and Update returns early.
        if (_clip)
        {
            _clip.name = Path.GetFileNameWithoutExtension(path);
            _src.clip = _clip;
            Plugin.Log.LogInfo($"Bhop song: {Path.GetFileName(path)} ({_clip.length:0}s)");
        }
    }

    /// <summary>Called from the Jump postfix for each hop of a chain.</summary>
    public static void OnHop(int chain, bool auto)
    {
        if (!_instance || !Plugin.SongEnabled.Value || !_instance._clip)
        {
            return;
        }
        // With the default of 3, the first two hops return here and the third starts the song.
        if (chain < Plugin.SongStartHops.Value)
        {
            return;
        }
        // ChainIsAuto stays true from the first auto hop until the chain breaks, so a chain that
        // mixes manual and auto hops counts as auto.
        if (Bhop.ChainIsAuto && !Plugin.SongWithAutoBhop.Value)
        {
            return;
        }

        _instance.StartSong();
    }

    /// <summary>Called when the chain breaks.</summary>
    public static void OnChainBroken()
    {
        if (!_instance)
        {
            return;
        }
        // Clearing the flag makes Update fade the volume to zero and then pause the source.
        _instance._wantSong = false;
        if (Plugin.SongRestartEachStreak.Value)
        {
            _instance._restartNext = true;
        }
    }

    private void StartSong()
    {
        _wantSong = true;
        // If the song is still playing, for example partway through a fade-out, only the flag
        // changes and Update fades it back up.
        if (_src.isPlaying)
        {
            return;
        }

        // The song restarts when a restart is pending or when the source was never paused. On
        // resume, the volume is near zero and Update fades it in at 4 per second, which takes 0.15
        // s to reach 0.6.
        if (_restartNext || !_paused)
        {
            _src.Stop();
            _src.Play();
            _src.volume = Plugin.SongVolume.Value;
            _restartNext = false;
        }
        else
        {
            // Pick up where the song left off rather than restarting from the top.
            _src.UnPause();
        }
        _paused = false;
    }

    private void Update()
    {
        // Must run every Update so jump presses are caught for the jump buffer.
        Bhop.PollJumpPress();

        // Hotkeys, off while typing in chat.
        if (Input.GetKeyDown(Plugin.AutoBhopKey.Value) && !ChatManager.IsTyping)
        {
            Plugin.AutoBhop.Value = !Plugin.AutoBhop.Value;
            _toast = Plugin.AutoBhop.Value ? "Auto bhop ON (hold jump)" : "Auto bhop OFF";
            _toastUntil = Time.unscaledTime + 2f;
        }

        if (Input.GetKeyDown(Plugin.SongToggleKey.Value) && !ChatManager.IsTyping)
        {
            Plugin.SongEnabled.Value = !Plugin.SongEnabled.Value;
            _toast = Plugin.SongEnabled.Value ? "Bhop song ON" : "Bhop song OFF";
            _toastUntil = Time.unscaledTime + 2f;

            // Turning it on mid-chain picks the music up immediately rather than at the next hop.
            if (Plugin.SongEnabled.Value && Bhop.Chain >= Plugin.SongStartHops.Value
                && (!Bhop.ChainIsAuto || Plugin.SongWithAutoBhop.Value)
                && _clip)
            {
                StartSong();
            }
        }

        // Without a local player the chain ends.
        if (!Player.LocalPlayer && Bhop.Chain > 0)
        {
            Bhop.Break();
        }

        if (!_src.clip)
        {
            return;
        }

        // Fade-in runs at a fixed 4 per second. Fade-out runs at SongVolume / fade, so full volume
        // reaches zero in SongFadeTime seconds, for example 0.6 / 0.75 = 0.8 per second. A fade
        // time of 0 becomes 0.01, which is close to instant.
        float target = _wantSong && Plugin.SongEnabled.Value ? Plugin.SongVolume.Value : 0f;
        float fade = Mathf.Max(0.01f, Plugin.SongFadeTime.Value);
        float rate = _wantSong ? 4f : Plugin.SongVolume.Value / fade;
        _src.volume = Mathf.MoveTowards(_src.volume, target, rate * Time.unscaledDeltaTime);

        // Pausing instead of stopping keeps the playback position for the next resume.
        if (target <= 0f && _src.isPlaying && _src.volume <= 0.001f)
        {
            _src.Pause();
            _paused = true;
        }
    }

    private void OnGUI()
    {
        // The styles are built on the first OnGUI call because they copy GUI.skin.label.
        if (_hud == null)
        {
            _hud = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontStyle = FontStyle.Bold,
                richText = true,
            };
            _toastStyle = new GUIStyle(_hud);
        }
        // The sizes scale with screen height. At 1080 pixels the HUD is 27 and the toast is 33.
        // Below 640 and 576 pixels the minimums of 16 and 18 apply.
        _hud.fontSize = Mathf.Max(16, Screen.height / 40);
        _toastStyle.fontSize = Mathf.Max(18, Screen.height / 32);

        if (_toast != null && Time.unscaledTime < _toastUntil)
        {
            Shadowed(new Rect(0, Screen.height * 0.20f, Screen.width, 50), $"<color=#7fe0ff>{_toast}</color>", _toastStyle);
        }

        // The speed line appears only from the second hop of a chain.
        if (!Plugin.ShowHud.Value || Bhop.Chain < 2 || !Player.LocalPlayer)
        {
            return;
        }

        float mult = Bhop.CurrentSpeed / Bhop.SprintSpeed;
        // The line turns red at top speed and yellow from 1.5 times sprint speed. For example, 15
        // m/s over a sprint speed of 6 gives 2.50x, which is red with MaxSpeed at 2.5.
        string col = mult >= Plugin.MaxSpeed.Value - 0.01f ? "#ff6a6a" : mult >= 1.5f ? "#ffd84a" : "#ffffff";
        string tag = Bhop.ChainIsAuto ? " <color=#7fe0ff>(auto)</color>" : "";

        float worth = KillBonus.CurrentWorth();
        if (worth > 1.001f)
        {
            tag += $"  <color=#9fff7a>kills ${worth:0.00}x</color>";
        }

        Shadowed(new Rect(0, Screen.height * 0.62f, Screen.width, 40),
            $"<color={col}>x{Bhop.Chain} hops  ·  {Bhop.CurrentSpeed:0.0} m/s  ({mult:0.00}x)</color>{tag}",
            _hud);
    }

    /// <summary>Text with a dark drop shadow so it stays readable on bright backgrounds.</summary>
    private static void Shadowed(Rect r, string text, GUIStyle style)
    {
        // The shadow copy has its rich-text tags removed, so their colours don't override the dark
        // tint. GUI.color is restored before the real text is drawn.
        string plain = Regex.Replace(text, "<.*?>", "");
        Color prev = GUI.color;
        GUI.color = new Color(0f, 0f, 0f, 0.75f);
        GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), plain, style);
        GUI.color = prev;
        GUI.Label(r, text, style);
    }
}
