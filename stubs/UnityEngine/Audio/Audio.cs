// Stand-in for Unity's audio: AudioClip holds real samples; AudioSource plays nothing aloud but keeps
// real time (time, isPlaying, pitch, pause) from the player loop; AudioSettings.dspTime advances with
// it; GetSpectrumData analyses the clip's samples at the current time (NAudio's FFT). Mixer parameters are kept.
using System;
using System.Collections.Generic;
using System.Linq;
using NAudio.Dsp;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioType { UNKNOWN, WAV, MPEG, OGGVORBIS }
    public enum FFTWindow { Rectangular, Triangle, Hamming, Hanning, Blackman, BlackmanHarris }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public int samples => data.Length / Math.Max(1, channels);
        public float length => samples / (float)frequency;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        /// <summary>Copies interleaved samples from the given sample frame into the array.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data.Length == 0 ? 0 : data[(start + i) % data.Length];
            return true;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            int start = offsetSamples * channels;
            for (int i = 0; i < buffer.Length && start + i < data.Length; i++) data[start + i] = buffer[i];
            return true;
        }
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        AudioClip clipValue;
        double position;
        bool playing, paused;
        double startAt = -1;

        public AudioClip clip { get => clipValue; set { clipValue = value; position = 0; } }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => playing && !paused;
        public float time
        {
            get => (float)position;
            set => position = clipValue == null ? 0 : Math.Max(0, Math.Min(value, clipValue.length));
        }
        public int timeSamples { get => clipValue == null ? 0 : (int)(position * clipValue.frequency); set => time = clipValue == null ? 0 : value / (float)clipValue.frequency; }

        /// <summary>
        /// Starts the clock on Awake rather than when play begins; it advances by unscaled time
        /// times pitch, and no sound is ever output.
        /// </summary>
        void Awake() => EngineLoop.PreUpdate += Tick;
        void OnEnable() { if (playOnAwake && clipValue != null && !playing) Play(); }
        void OnDestroy() => EngineLoop.PreUpdate -= Tick;

        public void Play() { if (clipValue == null) return; playing = true; paused = false; startAt = -1; }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() => paused = false;
        public void Stop() { playing = false; paused = false; position = 0; }

        void Tick()
        {
            if (!playing || paused || clipValue == null || destroyed) return;
            if (AudioListener.pause && !ignoreListenerPause) return;
            if (startAt >= 0) { if (AudioSettings.dspTime < startAt) return; startAt = -1; }
            position += Time.unscaledDeltaTime * pitch;
            if (position >= clipValue.length)
            {
                if (loop && clipValue.length > 0) position %= clipValue.length;
                else { playing = false; position = 0; }
            }
        }

        /// <summary>The magnitude spectrum of the clip around the current time: 2 x samples.Length frames of the channel,
        /// shaped by the window asked for, through NAudio's FFT (which scales by 1/n); the first samples.Length bins, times the volume.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length * 2;
            Array.Clear(samples, 0, samples.Length);
            // Gives all zeros while paused or stopped, and for any length that is not a power of
            // two (here n is twice the length, so 512 samples give a 1024-point FFT).
            if (clipValue == null || !isPlaying || n == 0 || (n & (n - 1)) != 0) return;
            int ch = clipValue.channels;
            var buffer = new float[n * ch];
            clipValue.GetData(buffer, Math.Max(0, timeSamples - n / 2));
            var frames = new Complex[n];
            for (int i = 0; i < n; i++) frames[i].X = (float)(buffer[i * ch + Math.Min(channel, ch - 1)] * Weight(window, i, n));
            FastFourierTransform.FFT(true, System.Numerics.BitOperations.Log2((uint)n), frames);
            for (int k = 0; k < samples.Length; k++) samples[k] = (float)Math.Sqrt(frames[k].X * frames[k].X + frames[k].Y * frames[k].Y) * volume;
        }

        /// <summary>The weight of frame i of n under the window.</summary>
        static double Weight(FFTWindow window, int i, int n)
        {
            double phase = 2 * Math.PI * i / (n - 1);
            switch (window)
            {
                case FFTWindow.Triangle: return 1 - Math.Abs(2.0 * i / (n - 1) - 1);
                case FFTWindow.Hamming: return FastFourierTransform.HammingWindow(i, n);
                case FFTWindow.Hanning: return FastFourierTransform.HannWindow(i, n);
                case FFTWindow.Blackman: return 0.42 - 0.5 * Math.Cos(phase) + 0.08 * Math.Cos(2 * phase);
                case FFTWindow.BlackmanHarris: return FastFourierTransform.BlackmannHarrisWindow(i, n);
                default: return 1;
            }
        }
    }

    public class AudioListener : AudioBehaviour
    {
        public static bool pause { get; set; }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// Equal to the loop's unscaled time, whereas Unity's dspTime follows the audio hardware
        /// clock.
        /// </summary>
        public static double dspTime => Time.unscaledTimeAsDouble;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        public AudioMixer(params string[] groupNames)
        {
            name = "MasterMixer";
            foreach (string g in groupNames.Prepend("Master")) groups.Add(new AudioMixerGroup { name = g });
        }
        /// <summary>
        /// Accepts any name and always returns true, unlike Unity, which returns false for a
        /// parameter the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        /// <summary>
        /// Returns false until SetFloat has set that name, whereas Unity gives the current value of
        /// any exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath)).ToArray();
    }
}
