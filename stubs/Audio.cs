// Stand-in for Unity's audio device: nothing is heard, an AudioSource keeps its state and prints
// each Play, Stop, Pause and UnPause with its clip and volume.
using System;

namespace UnityEngine;

public enum AudioType { MPEG = 13, OGGVORBIS = 14, WAV = 20 }

public class AudioClip : Object
{
    internal AudioClip(float length) => this.length = length;

    /// <summary>Seconds.</summary>
    public float length { get; }
}

public class AudioSource : Component
{
    public bool playOnAwake { get; set; }
    public bool loop { get; set; }
    public float spatialBlend { get; set; }
    public float volume { get; set; }
    public bool ignoreListenerPause { get; set; }
    public AudioClip clip { get; set; }
    public bool isPlaying { get; private set; }
    private bool _paused;

    public void Play() => Set("Play", true, false);

    public void Stop() => Set("Stop", false, false);

    public void Pause() => Set("Pause", false, isPlaying);

    public void UnPause() => Set("UnPause", isPlaying || _paused, false);

    private void Set(string action, bool playing, bool paused)
    {
        isPlaying = playing;
        _paused = paused;
        Console.WriteLine($"[Audio] {action} {clip?.name} (volume {volume:0.00})");
    }
}
