/*
 * Lazily yields each element whose selector key has not been seen yet, so the first element for
 * every key survives in source order and later duplicates are skipped.
 */
using System;
using System.Collections.Generic;

namespace Zenlelin.Common.Extensions
{
    public static class DistinctByExtension
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                // HashSet.Add returns false for a key already present, which is what filters out
                // the repeats.
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
