// Stand-in for UnityEngine.Video (VideoPlayer, VideoClip): no picture, but real playback time from the player loop, frame, end of clip and events.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public VideoClip() { }
        /// <summary>For the host: a clip of the given length in seconds.</summary>
        public VideoClip(string name, double length, double frameRate = 30) { this.name = name; this.length = length; this.frameRate = frameRate; }
        public double length { get; set; }
        public double frameRate { get; set; } = 30;
        public ulong frameCount => (ulong)Math.Round(length * frameRate);
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        VideoClip clipValue;
        double position;
        bool playing, paused, preparing, playWhenPrepared;
        public VideoClip clip { get => clipValue; set { if (clipValue == value) return; Stop(); clipValue = value; } }
        public string url { get; set; } = "";
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1;
        public RenderTexture targetTexture { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying => playing && !paused;
        /// <summary>
        /// A video set only by url has length 0 here, so once it plays it reaches its end on the
        /// next frame, stops and fires loopPointReached; Unity takes the length from the video at
        /// that address.
        /// </summary>
        public double length => clipValue?.length ?? 0;
        public float frameRate => (float)(clipValue?.frameRate ?? 0);
        public ulong frameCount => clipValue?.frameCount ?? 0;
        /// <summary>The frame shown: -1 before anything is shown.</summary>
        public long frame { get; private set; } = -1;
        public double time
        {
            get => position;
            set
            {
                position = Math.Max(0, Math.Min(value, length));
                if (isPrepared) frame = (long)Math.Min(Math.Floor(position * frameRate), Math.Max(0, (long)frameCount - 1));
            }
        }

        public event EventHandler prepareCompleted;
        public event EventHandler started;
        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        void OnEnable() { if (playOnAwake) Play(); }
        void OnDisable() => Stop();

        /// <summary>Loads the clip: prepared on the next frame.</summary>
        public void Prepare()
        {
            if (isPrepared || preparing) return;
            if (clipValue == null && string.IsNullOrEmpty(url)) { errorReceived?.Invoke(this, "No video clip or URL set"); return; }
            preparing = true;
        }

        public void Play()
        {
            if (!isPrepared) { Prepare(); if (preparing) playWhenPrepared = true; return; }
            bool wasPlaying = isPlaying;
            playing = true;
            paused = false;
            if (frame < 0) frame = 0;
            if (!wasPlaying) started?.Invoke(this);
        }

        public void Pause()
        {
            if (!isPrepared) { Prepare(); playWhenPrepared = false; return; }
            playing = true;
            paused = true;
        }

        public void Stop()
        {
            playing = paused = preparing = playWhenPrepared = isPrepared = false;
            position = 0;
            frame = -1;
        }

        void Update()
        {
            if (preparing)
            {
                preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (playWhenPrepared) { playWhenPrepared = false; Play(); }
                return;
            }
            if (!isPlaying) return;
            position += Time.unscaledDeltaTime * playbackSpeed;
            if (position >= length)
            {
                if (isLooping && length > 0) position %= length;
                else { position = length; playing = false; }
                loopPointReached?.Invoke(this);
            }
            frame = (long)Math.Min(Math.Floor(position * frameRate), Math.Max(0, (long)frameCount - 1));
        }
    }
}
