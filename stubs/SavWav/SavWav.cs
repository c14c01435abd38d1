// Stand-in for the commonly copied SavWav helper: writes an AudioClip as a 16-bit PCM WAV file (NAudio's WaveFileWriter).
using System;
using System.IO;
using NAudio.Wave;
using UnityEngine;

public static class SavWav
{
    /// <summary>Writes clip to folder/fileName (".wav" appended if missing), creating the folder; true on success.</summary>
    public static bool Save(string folder, string fileName, AudioClip clip)
    {
        if (clip == null) return false;
        if (!fileName.ToLowerInvariant().EndsWith(".wav")) fileName += ".wav";
        var path = Path.Combine(folder ?? "", fileName);
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);

        int channels = Math.Max(1, clip.channels);
        var samples = new float[clip.samples * channels];
        clip.GetData(samples, 0);
        short[] pcm = Array.ConvertAll(samples, s => (short)Math.Round(Mathf.Clamp(s, -1, 1) * short.MaxValue));
        using (var writer = new WaveFileWriter(path, new WaveFormat(clip.frequency, 16, channels)))
            writer.WriteSamples(pcm, 0, pcm.Length);
        return true;
    }
}
