using ralveria;

namespace ralveria
{
    public abstract class Utils
    {
        // Makes the native core crash, to try the crash reporting.
        public static System.Threading.Tasks.Task CrashCrashBaby() => System.Threading.Tasks.Task.FromException(NativeCore.NoNativeObject());

        internal static unsafe Utils FromCppOpt(StdLib.NativeUtilsRef* cpp)
        {
            // A zero first word of the native reference yields null instead of a wrapper around
            // nothing.
            return (*((long*)cpp) != 0) ? NativeMethods.UtilsFromCpp(cpp) : (null);
        }
        internal static unsafe Utils FromCpp(StdLib.NativeUtilsRef* cpp)
        {
            return FromCppOpt(cpp);
        }
    }

}
