// Stand-in for UnityEngine.Camera, Renderer, SpriteRenderer, MeshRenderer and RenderTexture: they keep their
// values and draw nothing; Camera maps screen, viewport and world points through its view (orthographic or perspective).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> enabledCameras = new List<Camera>();

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                enabledCameras.RemoveAll(c => !c);
                return enabledCameras.FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"))
                       ?? enabledCameras.FirstOrDefault(c => c.isActiveAndEnabled);
            }
        }
        public static Camera[] allCameras => enabledCameras.Where(c => c && c.isActiveAndEnabled).ToArray();
        public static int allCamerasCount => allCameras.Length;

        [field: SerializeField] public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        [field: SerializeField] public bool orthographic { get; set; }
        [field: SerializeField] public float orthographicSize { get; set; } = 5;
        [field: SerializeField] public float fieldOfView { get; set; } = 60;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;
        [field: SerializeField] public float farClipPlane { get; set; } = 1000;
        [field: SerializeField] public float depth { get; set; }
        [field: SerializeField] public int cullingMask { get; set; } = -1;
        [field: SerializeField] public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        [field: SerializeField] public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        [SerializeField] float m_Aspect = -1;

        public Rect pixelRect => targetTexture != null
            ? new Rect(rect.x * targetTexture.width, rect.y * targetTexture.height, rect.width * targetTexture.width, rect.height * targetTexture.height)
            : new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect { get => m_Aspect > 0 ? m_Aspect : pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = -1;
        public void Render() { }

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

    public class Renderer : Component
    {
        Material instanced;
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public Material sharedMaterial { get; set; }
        [field: SerializeField] public int sortingOrder { get; set; }
        [field: SerializeField] public string sortingLayerName { get; set; } = "Default";
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        /// <summary>As in Unity, reading material gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (instanced == null) sharedMaterial = instanced = sharedMaterial != null ? new Material(sharedMaterial) : new Material(Shader.Find("Sprites/Default"));
                return instanced;
            }
            set { sharedMaterial = instanced = value; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }
        [field: SerializeField] public Color color { get; set; } = Color.white;
        [field: SerializeField] public bool flipX { get; set; }
        [field: SerializeField] public bool flipY { get; set; }
        [field: SerializeField] public Vector2 size { get; set; } = Vector2.one;
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, DefaultHDR = 9 }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool IsCreated() => created;
        bool created;
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public bool Create() => created = true;
        public void Release() => created = false;
    }
}
