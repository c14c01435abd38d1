// Stand-in for Unity's Rect: a corner (x, y) and a size; setting one edge moves that edge only.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        float left, bottom, w, h;

        public Rect(float x, float y, float width, float height) { left = x; bottom = y; w = width; h = height; }
        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

        public float x { get => left; set => left = value; }
        public float y { get => bottom; set => bottom = value; }
        public float width { get => w; set => w = value; }
        public float height { get => h; set => h = value; }
        public Vector2 size { get => new Vector2(w, h); set { w = value.x; h = value.y; } }

        public float xMin { get => left; set { w += left - value; left = value; } }
        public float yMin { get => bottom; set { h += bottom - value; bottom = value; } }
        public float xMax { get => left + w; set => w = value - left; }
        public float yMax { get => bottom + h; set => h = value - bottom; }

        /// <summary>True for a point inside the rect or on its edge (x and y only).</summary>
        public bool Contains(Vector2 p) => p.x >= xMin && p.x <= xMax && p.y >= yMin && p.y <= yMax;
    }
}
