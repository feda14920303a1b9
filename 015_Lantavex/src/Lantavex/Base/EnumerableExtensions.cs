using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantavex.Base
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The only element, or null when there is none or more than one.
        /// </summary>
        public static T? SingleOrNull<T>(this IEnumerable<T> source) where T : struct
        {
            // At most two elements are read, so a long or endless source is not enumerated in
            // full.
            var two = source.Take(2).ToList();
            return two.Count == 1 ? two[0] : (T?)null;
        }

        public static T DefaultIfNotSingle<T>(this IEnumerable<T> source)
        {
            var two = source.Take(2).ToList();
            // For reference types, default is null, so no element, several elements, and a single
            // null element all look alike.
            return two.Count == 1 ? two[0] : default;
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class
        {
            return source.Where(s => s != null);
        }

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> source) where T : struct
        {
            return source.Where(s => s.HasValue).Select(s => s.Value);
        }

        /// <summary>
        /// The element with the least key (the first of equal ones).
        /// </summary>
        public static T MinBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            // The whole source is sorted, and First throws on an empty one.
            return source.OrderBy(keySelector).First();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var s in source)
                action(s);
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static IEnumerable<int?> MakeNullable(this IEnumerable<int> source)
        {
            return source.Select(i => (int?)i);
        }

        public static DefaultingDictionary<K, V> ToDefaultingDictionary<S, K, V>(this IEnumerable<S> source, Func<S, K> keySelector, Func<S, V> valueSelector, V defaultValue)
        {
            var result = new DefaultingDictionary<K, V>(defaultValue);
            foreach (var s in source)
                result.Add(keySelector(s), valueSelector(s));
            return result;
        }

        public static TimeSpan Sum<T>(this IEnumerable<T> source, Func<T, TimeSpan> selector)
        {
            // An empty source sums to TimeSpan.Zero. Going past TimeSpan.MaxValue throws
            // OverflowException.
            return source.Aggregate(TimeSpan.Zero, (sum, s) => sum + selector(s));
        }

        /// <summary>
        /// The first element of each key, in the source's order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, K>(this IEnumerable<T> source, Func<T, K> keySelector)
        {
            // The set belongs to the returned query, so a second enumeration yields nothing
            // because every key has already been seen.
            var seen = new HashSet<K>();
            return source.Where(s => seen.Add(keySelector(s)));
        }

        public static bool NotNullDefault(this bool? value)
        {
            return value ?? false;
        }

        public static int NotNullFK(this int? value)
        {
            return value ?? throw new InvalidOperationException("Foreign key is null");
        }

        public static int NotNullFK(this int value)
        {
            return value;
        }

        /// <summary>
        /// The elements in arrays of the given size, the last one shorter when the count does not divide evenly
        /// (net48 has no Enumerable.Chunk).
        /// </summary>
        public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> source, int size)
        {
            // A size of 0 returns the whole source as one array. A negative size throws
            // ArgumentOutOfRangeException when enumeration starts.
            var chunk = new List<T>(size);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    // A copy is yielded, so clearing the buffer leaves arrays already handed out
                    // unchanged.
                    yield return chunk.ToArray();
                    chunk.Clear();
                }
            }
            if (chunk.Count > 0)
                yield return chunk.ToArray();
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        /// <summary>
        /// This appends a single item: a source of 1 and 2 followed by 3 yields 1, 2, 3.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, T item) => source.Concat(new[] { item });
    }
}
