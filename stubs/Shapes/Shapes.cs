// Stand-in for Shapes: shape components that keep their values and draw nothing, and the immediate-mode drawer base.
using System;
using UnityEngine;

namespace Shapes
{
    public enum DiscType { Disc, Pie, Ring, Arc }
    public enum ShapesBlendMode { Opaque, Transparent, Additive, Multiplicative, Screen, Darken, Lighten, LinearBurn, ColorBurn, ColorDodge, Subtractive }
    public enum LineEndCap { None, Square, Round }
    public enum ThicknessSpace { Meters, Pixels, Noots }
    public enum DashType { Basic, Angled, Rounded }
    public enum DashSpace { Meters, Relative, FixedCount }

    [Serializable]
    public class DashStyle
    {
        public DashType type = DashType.Basic;
        public DashSpace space = DashSpace.Meters;
        public float size = 4, spacing = 4, offset;
        public DashStyle Clone() => (DashStyle)MemberwiseClone();
    }

    public class ShapeRenderer : MonoBehaviour
    {
        [SerializeField] Color color = Color.white;
        [SerializeField] ShapesBlendMode blendMode = ShapesBlendMode.Transparent;
        [SerializeField] int sortingOrder;
        public virtual Color Color { get => color; set => color = value; }
        public ShapesBlendMode BlendMode { get => blendMode; set => blendMode = value; }
        public int SortingOrder { get => sortingOrder; set => sortingOrder = value; }
    }

    public class Disc : ShapeRenderer
    {
        [SerializeField] DiscType type = DiscType.Disc;
        [SerializeField] float radius = 1, thickness = 0.5f, angRadiansStart, angRadiansEnd = Mathf.PI * 2, dashOffset;
        [SerializeField] bool dashed;
        [SerializeField] DashStyle dashStyle = new DashStyle();
        public DiscType Type { get => type; set => type = value; }
        public float Radius { get => radius; set => radius = value; }
        public float Thickness { get => thickness; set => thickness = value; }
        public float AngRadiansStart { get => angRadiansStart; set => angRadiansStart = value; }
        public float AngRadiansEnd { get => angRadiansEnd; set => angRadiansEnd = value; }
        public bool Dashed { get => dashed; set => dashed = value; }
        public DashStyle DashStyle { get => dashStyle; set => dashStyle = value; }
        public float DashOffset { get => dashOffset; set => dashOffset = value; }
        public Color ColorInner { get => Color; set => Color = value; }
        public Color ColorOuter { get => Color; set => Color = value; }
    }

    public class Line : ShapeRenderer
    {
        [SerializeField] Vector3 start = Vector3.zero, end = Vector3.right;
        [SerializeField] float thickness = 0.125f, dashOffset;
        [SerializeField] bool dashed;
        [SerializeField] LineEndCap endCaps = LineEndCap.Round;
        public Vector3 Start { get => start; set => start = value; }
        public Vector3 End { get => end; set => end = value; }
        public float Thickness { get => thickness; set => thickness = value; }
        public bool Dashed { get => dashed; set => dashed = value; }
        public float DashOffset { get => dashOffset; set => dashOffset = value; }
        public LineEndCap EndCaps { get => endCaps; set => endCaps = value; }
        public Color ColorStart { get => Color; set => Color = value; }
        public Color ColorEnd { get => Color; set => Color = value; }
    }

    public class Rectangle : ShapeRenderer
    {
        [SerializeField] float width = 1, height = 1, cornerRadius, thickness = 0.1f, dashOffset;
        [SerializeField] bool dashed;
        public float Width { get => width; set => width = value; }
        public float Height { get => height; set => height = value; }
        public float CornerRadius { get => cornerRadius; set => cornerRadius = value; }
        public float Thickness { get => thickness; set => thickness = value; }
        public bool Dashed { get => dashed; set => dashed = value; }
        public float DashOffset { get => dashOffset; set => dashOffset = value; }
    }

    public class RegularPolygon : ShapeRenderer
    {
        [SerializeField] int sides = 6;
        [SerializeField] float radius = 1, angle;
        public int Sides { get => sides; set => sides = Math.Max(3, value); }
        public float Radius { get => radius; set => radius = value; }
        public float Angle { get => angle; set => angle = value; }
    }

    /// <summary>Base of components that draw with Draw.* each frame; nothing renders here, so DrawShapes is never called by the engine.</summary>
    public class ImmediateModeShapeDrawer : MonoBehaviour
    {
        public bool useCullingMasks;
        public virtual void OnEnable() { }
        public virtual void OnDisable() { }
        public virtual void DrawShapes(Camera cam) { }
    }
}
