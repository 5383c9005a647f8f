// Stand-in for the outside collections helpers (Autodesk.Extensions.Collections): Chunk splits a
// sequence into arrays of at most the given size, in order.
using System;
using System.Collections.Generic;

namespace Autodesk.Extensions.Collections
{
    public static class EnumerableChunkExtensions
    {
        public static IEnumerable<T[]> Chunk<T>(this IEnumerable<T> source, int size)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (size < 1) throw new ArgumentOutOfRangeException(nameof(size));
            var chunk = new List<T>(size);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk.ToArray();
                    chunk.Clear();
                }
            }
            if (chunk.Count > 0) yield return chunk.ToArray();
        }
    }
}
