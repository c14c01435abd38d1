// Stand-in for URP's volume framework (Volume, VolumeProfile, parameters, Bloom, RenderPassEvent): keeps the values set, draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        public float weight = 1;
        public VolumeProfile sharedProfile;
        VolumeProfile instance;

        /// <summary>The volume's own profile (a copy of sharedProfile, made on first use, or an empty one).</summary>
        public VolumeProfile profile
        {
            get
            {
                if (instance != null) return instance;
                instance = sharedProfile != null ? sharedProfile.Copy() : ScriptableObject.CreateInstance<VolumeProfile>();
                return instance;
            }
            set => instance = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (Has<T>()) throw new InvalidOperationException("Component already exists in the volume");
            T c = CreateInstance<T>();
            if (overrides) c.SetAllOverridesTo(true);
            components.Add(c);
            return c;
        }

        public bool Has<T>() where T : VolumeComponent => components.Any(c => c is T);

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }

        internal VolumeProfile Copy()
        {
            VolumeProfile p = Instantiate(this);
            p.components = components.Select(c => Instantiate(c)).ToList();
            return p;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public void SetAllOverridesTo(bool state)
        {
            // Only public fields are searched here, so a parameter held in a private or protected
            // field keeps its override state; URP's VolumeComponent sets those parameters too.
            foreach (var f in GetType().GetFields())
                if (f.GetValue(this) is VolumeParameter p) p.overrideState = state;
        }
    }

    [Serializable]
    public abstract class VolumeParameter
    {
        [SerializeField] protected bool m_OverrideState;
        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;
        public VolumeParameter(T value = default, bool overrideState = false) { m_Value = value; this.overrideState = overrideState; }
        public virtual T value { get => m_Value; set => m_Value = value; }
        public override string ToString() => $"{value} ({overrideState})";
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class MinFloatParameter : FloatParameter
    {
        public float min;
        public MinFloatParameter(float value, float min, bool overrideState = false) : base(value, overrideState) { this.min = min; }
        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, min); }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent
    {
        /// <summary>
        /// Intensity is the only Bloom setting in this stub; URP's Bloom also carries threshold,
        /// scatter, tint and further parameters.
        /// </summary>
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f, true);
    }

    public enum RenderPassEvent
    {
        BeforeRendering = 0, BeforeRenderingShadows = 50, AfterRenderingShadows = 100, BeforeRenderingPrePasses = 150,
        AfterRenderingPrePasses = 200, BeforeRenderingGbuffer = 210, AfterRenderingGbuffer = 220, BeforeRenderingDeferredLights = 230,
        AfterRenderingDeferredLights = 240, BeforeRenderingOpaques = 250, AfterRenderingOpaques = 300, BeforeRenderingSkybox = 350,
        AfterRenderingSkybox = 400, BeforeRenderingTransparents = 450, AfterRenderingTransparents = 500,
        BeforeRenderingPostProcessing = 550, AfterRenderingPostProcessing = 600, AfterRendering = 1000,
    }
}
