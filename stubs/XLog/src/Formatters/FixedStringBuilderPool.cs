// A stand-in for the XLog library (no registry serves it): a small fixed pool of reusable builders.
using System.Text;
using System.Threading;

namespace XLog.Formatters
{
    public static class FixedStringBuilderPool
    {
        private const int Size = 8;
        private static readonly StringBuilder[] _builders = new StringBuilder[Size];
        private static readonly int[] _taken = new int[Size];

        /// <summary>
        /// Takes a free builder and gives its slot in index; when all are taken, a new builder
        /// comes back with index -1.
        /// </summary>
        public static StringBuilder Get(out int index)
        {
            for (var i = 0; i < Size; i++)
            {
                if (Interlocked.CompareExchange(ref _taken[i], 1, 0) == 0)
                {
                    index = i;
                    return _builders[i] ?? (_builders[i] = new StringBuilder());
                }
            }
            index = -1;
            return new StringBuilder();
        }

        public static void Return(int index, StringBuilder builder)
        {
            if (index < 0 || index >= Size)
            {
                return;
            }
            builder.Clear();
            Volatile.Write(ref _taken[index], 0);
        }
    }
}
