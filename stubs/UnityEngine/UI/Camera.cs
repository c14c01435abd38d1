// Stand-in for UnityEngine.Camera, Renderer, SpriteRenderer and RenderTexture: they keep their
// values and draw nothing; Camera maps screen, viewport and world points through its view (orthographic or perspective).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> enabledCameras = new List<Camera>();

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                enabledCameras.RemoveAll(c => !c);
                // With no enabled camera tagged MainCamera, this stub falls back to the first
                // enabled camera, unlike Unity, which then returns null.
                return enabledCameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                       ?? enabledCameras.FirstOrDefault(c => c.isActiveAndEnabled);
            }
        }

        [field: SerializeField] public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        [field: SerializeField] public bool orthographic { get; set; }
        [field: SerializeField] public float orthographicSize { get; set; } = 5;
        [field: SerializeField] public float fieldOfView { get; set; } = 60;
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        [field: SerializeField] public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        [SerializeField] float m_Aspect = -1;

        public Rect pixelRect => targetTexture != null
            ? new Rect(rect.x * targetTexture.width, rect.y * targetTexture.height, rect.width * targetTexture.width, rect.height * targetTexture.height)
            : new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect { get => m_Aspect > 0 ? m_Aspect : pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }

        void OnEnable() { if (!enabledCameras.Contains(this)) enabledCameras.Add(this); }
        void OnDisable() => enabledCameras.Remove(this);

        float HalfHeightAt(float distance) => orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeightAt(v.z);
            var local = new Vector3((v.x * 2 - 1) * h * aspect, (v.y * 2 - 1) * h, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            float h = HalfHeightAt(local.z);
            if (h == 0) h = 1e-6f;
            return new Vector3((local.x / (h * aspect) + 1) * 0.5f, (local.y / h + 1) * 0.5f, local.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, p.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect r = pixelRect;
            return new Vector3(v.x * r.width + r.x, v.y * r.height + r.y, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));
    }

    /// <summary>
    /// Empty here, so it lacks Unity's Renderer members such as enabled, material and bounds.
    /// </summary>
    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Only width and height are kept and depth and format are ignored, unlike Unity, whose
        /// RenderTexture stores both.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
    }
}
