// Stand-in for Shapes' immediate-mode API (Draw, DrawCommand, StyleStack): keeps the draw state, draws nothing.
using System;
using UnityEngine;

namespace Shapes
{
    /// <summary>What Draw.Command returns; disposing it ends the command.</summary>
    public class DrawCommand : IDisposable
    {
        /// <summary>
        /// Only lowers the nesting count; in Shapes, disposing the command is what hands the draws
        /// queued since Command to the camera.
        /// </summary>
        public void Dispose() => Draw.commandDepth = Math.Max(0, Draw.commandDepth - 1);
    }

    /// <summary>Saves the draw state when created and restores it when disposed (Draw.Scope / Draw.StyleScope).</summary>
    public struct StyleStack : IDisposable
    {
        readonly Draw.State saved;
        internal StyleStack(Draw.State saved) => this.saved = saved;
        public void Dispose() { if (saved != null) Draw.Restore(saved); }
    }

    public static class Draw
    {
        internal class State
        {
            public Matrix4x4 matrix;
            public Color color;
            public float thickness, radius;
            public ThicknessSpace thicknessSpace, radiusSpace;
            public LineEndCap lineEndCaps;
            public bool useDashes;
            public DashStyle dashStyle;
            public ShapesBlendMode blendMode;
        }

        internal static int commandDepth;
        public static Matrix4x4 Matrix { get; set; } = Matrix4x4.identity;
        public static Color Color { get; set; } = Color.white;
        public static float Thickness { get; set; } = 0.05f;
        public static float Radius { get; set; } = 1;
        public static ThicknessSpace ThicknessSpace { get; set; }
        public static ThicknessSpace RadiusSpace { get; set; }
        public static ThicknessSpace SizeSpace { get => ThicknessSpace; set { ThicknessSpace = value; RadiusSpace = value; } }
        public static LineEndCap LineEndCaps { get; set; } = LineEndCap.Round;
        public static bool UseDashes { get; set; }
        public static DashStyle DashStyle { get; set; } = new DashStyle();
        public static ShapesBlendMode BlendMode { get; set; } = ShapesBlendMode.Transparent;

        public static DrawCommand Command(Camera cam)
        {
            commandDepth++;
            return new DrawCommand();
        }
        /// <summary>The real second parameter is UnityEngine.Rendering.Universal.RenderPassEvent; any enum is taken so Shapes doesn't depend on the URP stand-in.</summary>
        public static DrawCommand Command<TEvent>(Camera cam, TEvent cameraEvent) where TEvent : struct, Enum => Command(cam);

        public static StyleStack Scope => new StyleStack(Save());
        public static StyleStack StyleScope => new StyleStack(Save());

        static State Save() => new State
        {
            matrix = Matrix, color = Color, thickness = Thickness, radius = Radius, thicknessSpace = ThicknessSpace, radiusSpace = RadiusSpace,
            lineEndCaps = LineEndCaps, useDashes = UseDashes, dashStyle = DashStyle?.Clone(), blendMode = BlendMode
        };
        internal static void Restore(State s)
        {
            Matrix = s.matrix; Color = s.color; Thickness = s.thickness; Radius = s.radius; ThicknessSpace = s.thicknessSpace; RadiusSpace = s.radiusSpace;
            LineEndCaps = s.lineEndCaps; UseDashes = s.useDashes; DashStyle = s.dashStyle; BlendMode = s.blendMode;
        }
        /// <summary>
        /// These and the other shape calls return at once here; in Shapes they add geometry to the
        /// open draw command with the current Draw state.
        /// </summary>
        public static void Line(Vector3 start, Vector3 end, Color color) { }
        public static void Disc(Vector3 pos) { }
        public static void Disc(Vector3 pos, float radius, Color color) { }
        public static void Ring(Vector3 pos) { }
        public static void Ring(Vector3 pos, float radius, Color color) { }
        public static void Ring(Vector3 pos, float radius, float thickness, Color color) { }
        public static void Arc(Vector3 pos, Quaternion rot, float angleRadStart, float angleRadEnd) { }
        public static void Rectangle(Vector3 pos, Rect rect, float cornerRadius) { }
    }
}
