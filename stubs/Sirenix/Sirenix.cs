// Stand-in for Sirenix Odin Inspector: its attributes (drawing only, no effect at run time) and the
// Sirenix.Utilities extension methods the game calls.
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class SirenixExtensions
    {
        public static bool IsNullOrWhitespace(this string s) => string.IsNullOrWhiteSpace(s);
        public static bool IsNullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source) action(item);
            return source;
        }
    }
}
