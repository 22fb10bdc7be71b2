/*
 * Finds where a byte pattern first occurs in a byte sequence, searching from an optional start
 * index.
 */
namespace MelreRex
{
    static class Extensions
    {
        internal static int PatternAt(this IEnumerable<byte> source, byte[] pattern)
        {
            return PatternAt(source, 0, pattern);
        }

        /// <summary>
        /// Copies the sequence into a list, then compares a pattern-length window at each index
        /// from startPos and returns the first matching index, or -1.
        /// </summary>
        internal static int PatternAt(this IEnumerable<byte> source, int startPos, byte[] pattern)
        {
            var bytes = source.ToList();
            if (startPos >= bytes.Count)
            {
                return -1;
            }
            for (int i = startPos; i < bytes.Count; i++)
            {
                if (bytes.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
