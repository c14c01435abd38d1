// Stand-in for the commonly copied SavWav helper: writes an AudioClip as a 16-bit PCM WAV file.
using System;
using System.IO;
using System.Text;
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

        int channels = Math.Max(1, clip.channels), rate = clip.frequency;
        var samples = new float[clip.samples * channels];
        clip.GetData(samples, 0);
        int dataBytes = samples.Length * 2;

        using (var w = new BinaryWriter(File.Create(path)))
        {
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + dataBytes); w.Write(Encoding.ASCII.GetBytes("WAVE"));
            w.Write(Encoding.ASCII.GetBytes("fmt ")); w.Write(16); w.Write((short)1); w.Write((short)channels);
            w.Write(rate); w.Write(rate * channels * 2); w.Write((short)(channels * 2)); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(dataBytes);
            foreach (var s in samples) w.Write((short)Math.Round(Math.Max(-1f, Math.Min(1f, s)) * short.MaxValue));
        }
        return true;
    }
}
