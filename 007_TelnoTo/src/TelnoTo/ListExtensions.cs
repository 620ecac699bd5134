/*
 * Splits a list into consecutive sublists of chunkSize items each, in the original order; only the
 * last chunk can be shorter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoTo
{
    public static class ListExtensions
    {
        // Splits a list into chunks of the specified size
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            // Integer division of the index picks the group: with chunkSize 3, indexes 0–2 form
            // chunk 0 and 3–5 form chunk 1; a chunkSize of 0 throws DivideByZeroException.
            return source.Select((x, i) => new { Index = i, Value = x })
                         .GroupBy(x => x.Index / chunkSize)
                         .Select(x => x.Select(v => v.Value).ToList())
                         .ToList();
        }
    }
}
