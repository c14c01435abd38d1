// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image, RawImage, CanvasScaler and
// GraphicRaycaster keep their values and draw nothing; CanvasScaler sets its Canvas's scaleFactor as Unity's does.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;
        public static Material defaultGraphicMaterial => s_DefaultUI ??= new Material(Shader.Find("UI/Default"));

        [SerializeField] protected Material m_Material;
        [field: SerializeField] public virtual Color color { get; set; } = Color.white;
        [field: SerializeField] public bool raycastTarget { get; set; } = true;

        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();
        public int depth => -1;

        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        public virtual void SetLayoutDirty() { }
        public virtual void SetNativeSize() { }
        /// <summary>Sets the CanvasRenderer's alpha at once (no fade is drawn).</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => canvasRenderer.SetAlpha(alpha);
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
            => canvasRenderer.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, canvasRenderer.GetAlpha()));
    }

    public abstract class MaskableGraphic : Graphic
    {
        [field: SerializeField] public bool maskable { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] float m_FillAmount = 1;
        [field: SerializeField] public Sprite sprite { get; set; }
        Sprite m_OverrideSprite;
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : sprite; set => m_OverrideSprite = value; }
        [field: SerializeField] public Type type { get; set; }
        [field: SerializeField] public bool preserveAspect { get; set; }
        [field: SerializeField] public bool fillCenter { get; set; } = true;
        [field: SerializeField] public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        [field: SerializeField] public int fillOrigin { get; set; }
        [field: SerializeField] public bool fillClockwise { get; set; } = true;
        [field: SerializeField] public float pixelsPerUnitMultiplier { get; set; } = 1;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public bool hasBorder => false;
        public override Texture mainTexture => overrideSprite != null ? overrideSprite.texture : null;
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [field: SerializeField] public Texture texture { get; set; }
        [field: SerializeField] public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public override Texture mainTexture => texture;
        public override void SetNativeSize()
        {
            if (texture != null && rectTransform != null)
                rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [field: SerializeField] public ScaleMode uiScaleMode { get; set; }
        [field: SerializeField] public float scaleFactor { get; set; } = 1;
        [field: SerializeField] public float referencePixelsPerUnit { get; set; } = 100;
        [field: SerializeField] public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        [field: SerializeField] public ScreenMatchMode screenMatchMode { get; set; }
        [SerializeField] float m_MatchWidthOrHeight;
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = Mathf.Clamp01(value); }

        protected override void OnEnable() => Handle();
        void Update() => Handle();

        void Handle()
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            canvas.scaleFactor = uiScaleMode == ScaleMode.ScaleWithScreenSize ? ScreenSizeScale() : scaleFactor;
            canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        }

        float ScreenSizeScale()
        {
            float w = Screen.width / referenceResolution.x, h = Screen.height / referenceResolution.y;
            switch (screenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default: return Mathf.Pow(2, Mathf.Lerp(Mathf.Log(w, 2), Mathf.Log(h, 2), matchWidthOrHeight));
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        [field: SerializeField] public bool ignoreReversedGraphics { get; set; } = true;
        [field: SerializeField] public BlockingObjects blockingObjects { get; set; }
    }
}
