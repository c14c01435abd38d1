// Stand-in for Unity's drawing types: ParticleSystem, Sprite, Texture, Shader and Material keep the values
// set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        float durationValue = 5;
        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren) { isPlaying = true; if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) p.isPlaying = true; }
        public void Stop() => Stop(true);
        /// <summary>
        /// The withChildren and behavior arguments are ignored, so only this system stops; Unity,
        /// given true, also stops the child systems.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior = ParticleSystemStopBehavior.StopEmitting) => isPlaying = false;

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) => this.ps = ps;
            public float duration { get => ps.durationValue; set => ps.durationValue = value; }
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
    }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        /// <summary>
        /// The pivot and pixelsPerUnit arguments are not kept, while Unity's Sprite stores and
        /// exposes both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
            => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader shader) { }
        public void SetFloat(int id, float v) => props["#" + id] = v;
        public float GetFloat(int id) => props.TryGetValue("#" + id, out object v) && v is float f ? f : 0;
        public void SetColor(string n, Color v) => props[n] = v;
    }
}
