/*
 * Converts a native Utils reference to a managed Utils, returning null when the reference's first
 * 64-bit word is zero.
 */
using ralveria;

namespace ralveria
{
    public abstract partial class Utils
    {
        internal static unsafe Utils FromCppOpt(StdLib.NativeUtilsRef* cpp)
        {
            return (*((long*)cpp) != 0) ? NativeMethods.UtilsFromCpp(cpp) : (null);
        }
        internal static unsafe Utils FromCpp(StdLib.NativeUtilsRef* cpp)
        {
            return FromCppOpt(cpp);
        }
    }

}
