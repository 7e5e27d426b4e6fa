/*
 * Recursion depth values: -1 means infinite and 0 means none, while Of returns the given depth
 * unchanged.
 */
namespace EvriLix.Data.FileIndex
{
    public struct RecursionDepth
    {
        public static int Of(int depth) => depth;

        public static int Infinite = -1;
        public static int None = 0;
    }
}
