/*
 * Float-to-int helpers over Mathf. Round sends .5 to the even integer, as Mathf.RoundToInt does.
 */
using UnityEngine;

namespace Utils
{
    public static class Extensions
    {
        public static int Round(this float value) => Mathf.RoundToInt(value);
        public static int Floor(this float value) => Mathf.FloorToInt(value);
        public static int Ceil(this float value) => Mathf.CeilToInt(value);
    }
}
