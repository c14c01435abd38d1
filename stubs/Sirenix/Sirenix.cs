// Stand-in for Sirenix.Utilities: the extension methods the game calls (the Odin attributes are in stubs/Misc).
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
