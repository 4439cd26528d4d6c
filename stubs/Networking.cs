// Stand-in for Unity's web requests, for file URIs: the file is read and its audio length decoded
// for real (WAV from its header, MP3 through NLayer, OGG through NVorbis).
using System;
using System.IO;
using System.Text;
using NLayer;
using NVorbis;

namespace UnityEngine.Networking;

public class UnityWebRequest : IDisposable
{
    public enum Result { InProgress, Success, ConnectionError, DataProcessingError }

    private readonly string _uri;
    private readonly AudioType _type;

    internal UnityWebRequest(string uri, AudioType type)
    {
        _uri = uri;
        _type = type;
    }

    public Result result { get; private set; }
    public string error { get; private set; }
    internal AudioClip Clip { get; private set; }

    /// <summary>Reads the file now; a coroutine that yields this resumes in the next frame.</summary>
    public object SendWebRequest()
    {
        // The file is read and decoded at once and null is returned, while Unity returns an
        // operation that finishes later; a URI without the file prefix is taken as a plain path.
        string path = _uri.StartsWith("file:///") ? _uri.Substring("file:///".Length) : _uri;
        if (!File.Exists(path))
        {
            result = Result.ConnectionError;
            error = "Cannot connect to destination host";
            return null;
        }
        try
        {
            Clip = new AudioClip(Length(path));
            result = Result.Success;
        }
        catch (Exception e)
        {
            result = Result.DataProcessingError;
            error = "Cannot decode the audio: " + e.Message;
        }
        return null;
    }

    private float Length(string path)
    {
        using FileStream stream = File.OpenRead(path);
        TimeSpan length = _type switch
        {
            AudioType.MPEG => new MpegFile(stream).Duration,
            AudioType.OGGVORBIS => new VorbisReader(stream, false).TotalTime,
            _ => WavLength(new BinaryReader(stream)),
        };
        if (length <= TimeSpan.Zero)
        {
            throw new InvalidDataException("no audio in the file");
        }
        return (float)length.TotalSeconds;
    }

    /// <summary>The data chunk's size over the fmt chunk's bytes per second.</summary>
    private static TimeSpan WavLength(BinaryReader reader)
    {
        if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF" || Encoding.ASCII.GetString(reader.ReadBytes(8), 4, 4) != "WAVE")
        {
            throw new InvalidDataException("not a RIFF WAVE file");
        }
        int bytesPerSecond = 0;
        while (true)
        {
            string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
            int size = reader.ReadInt32();
            if (chunk == "data" && bytesPerSecond > 0)
            {
                return TimeSpan.FromSeconds((double)size / bytesPerSecond);
            }
            byte[] body = reader.ReadBytes(size + (size & 1));
            if (chunk == "fmt ")
            {
                bytesPerSecond = BitConverter.ToInt32(body, 8);
            }
        }
    }

    /// <summary>
    /// Unity frees the request's native resources here, but this stub holds none.
    /// </summary>
    public void Dispose()
    {
    }
}

public static class UnityWebRequestMultimedia
{
    public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new(uri, audioType);
}

public static class DownloadHandlerAudioClip
{
    public static AudioClip GetContent(UnityWebRequest www) => www.Clip;
}
