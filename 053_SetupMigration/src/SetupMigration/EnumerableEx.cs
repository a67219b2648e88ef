/*
 * Keeps the first element seen for each key, using a set that records keys as the lazy Where
 * enumerates the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SetupMigration {
    internal static class EnumerableEx {
        internal static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) {
            var knownKeys = new HashSet<TKey>();

            return source.Where(element => knownKeys.Add(keySelector(element)));
        }
    }
}
