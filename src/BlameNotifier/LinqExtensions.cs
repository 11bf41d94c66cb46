using System;
using System.Collections.Generic;

namespace BelraVex.BlameNotifier
{
    public static class LinqExtensions
    {
        /// <summary>
        /// The item, then each next one, until nextItem gives null.
        /// </summary>
        public static IEnumerable<TSource> FromHierarchy<TSource>(this TSource source, Func<TSource, TSource> nextItem)
            where TSource : class
        {
            for (var current = source; current != null; current = nextItem(current))
            {
                yield return current;
            }
        }
    }
}
