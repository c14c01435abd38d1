// Stand-in for Shapes: shape components that keep their values and draw nothing, and the immediate-mode drawer base.
using System;
using UnityEngine;

namespace Shapes
{
    public enum ShapesBlendMode { Opaque, Transparent, Additive, Multiplicative, Screen, Darken, Lighten, LinearBurn, ColorBurn, ColorDodge, Subtractive }
    public enum LineEndCap { None, Square, Round }
    public enum ThicknessSpace { Meters, Pixels, Noots }
    public enum DashType { Basic, Angled, Rounded }

    [Serializable]
    public class DashStyle
    {
        public DashType type = DashType.Basic;
        public float offset;
        public DashStyle Clone() => (DashStyle)MemberwiseClone();
    }

    public class ShapeRenderer : MonoBehaviour
    {
        [SerializeField] Color color = Color.white;
        [SerializeField] int sortingOrder;
        public virtual Color Color { get => color; set => color = value; }
        public int SortingOrder { get => sortingOrder; set => sortingOrder = value; }
    }

    public class Disc : ShapeRenderer
    {
        [SerializeField] float angRadiansStart, angRadiansEnd = Mathf.PI * 2, dashOffset;
        public float AngRadiansStart { get => angRadiansStart; set => angRadiansStart = value; }
        public float AngRadiansEnd { get => angRadiansEnd; set => angRadiansEnd = value; }
        public float DashOffset { get => dashOffset; set => dashOffset = value; }
    }

    /// <summary>
    /// Empty here, while the Shapes Line has members such as Start, End and Thickness.
    /// </summary>
    public class Line : ShapeRenderer
    {
    }

    public class Rectangle : ShapeRenderer
    {
        [SerializeField] float width = 1, height = 1, dashOffset;
        public float Width { get => width; set => width = value; }
        public float Height { get => height; set => height = value; }
        public float DashOffset { get => dashOffset; set => dashOffset = value; }
    }

    public class RegularPolygon : ShapeRenderer
    {
    }

    /// <summary>Base of components that draw with Draw.* each frame; nothing renders here, so DrawShapes is never called by the engine.</summary>
    public class ImmediateModeShapeDrawer : MonoBehaviour
    {
        /// <summary>
        /// Empty here; in Shapes, enabling the drawer hooks it to camera rendering so DrawShapes
        /// runs for each camera.
        /// </summary>
        public virtual void OnEnable() { }
        public virtual void OnDisable() { }
        public virtual void DrawShapes(Camera cam) { }
    }
}
