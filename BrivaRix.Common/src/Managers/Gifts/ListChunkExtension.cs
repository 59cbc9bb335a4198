/*
 * Splits a sequence into consecutive chunks of chunksize items, with the last chunk possibly
 * shorter; for example, five items with size 2 give chunks of 2, 2 and 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrivaRix.Common.Managers.Gifts
{
    public static class ListChunkExtension
    {
        public static IEnumerable<IEnumerable<T>> Chunk<T>(
            this IEnumerable<T> source, int chunksize)
        {
            while (source.Any())
            {
                yield return source.Take(chunksize);
                source = source.Skip(chunksize);
            }
        }
    }
}
