// Stand-ins for Tymski's SceneReference, Unity.VisualScripting's StringUtility.TrimEnd and UnityEngine.Audio's AudioMixerSnapshot.
using System;
using UnityEngine;

namespace Tymski
{
    [Serializable]
    public class SceneReference
    {
        [SerializeField] string scenePath = "";
        public SceneReference() { }
        /// <summary>The scene's asset path, e.g. "Assets/Scenes/Game.unity" (the host sets it).</summary>
        public string ScenePath { get => scenePath; set => scenePath = value ?? ""; }
        public override string ToString() => ScenePath;
    }
}

namespace Unity.VisualScripting
{
    public static class StringUtility
    {
        /// <summary>Removes one trailing occurrence of value, if the string ends with it.</summary>
        public static string TrimEnd(this string source, string value)
            => source != null && !string.IsNullOrEmpty(value) && source.EndsWith(value, StringComparison.Ordinal) ? source.Substring(0, source.Length - value.Length) : source;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        /// <summary>Nothing is heard, so there is nothing to blend to.</summary>
        public void TransitionTo(float timeToReach) { }
    }
}
