// Stand-in for the native core (ralveria): Utils' call that makes the core crash, to try the crash reporting; the
// core is not in this repository, so it ends at once through NativeCore (Module1.cs beside this file) with a failed
// task. The rest of Utils is in 019_melranex/src/ralveria/Utils.cs.
namespace ralveria
{
    public abstract partial class Utils
    {
        // Makes the native core crash, to try the crash reporting.
        public static System.Threading.Tasks.Task CrashCrashBaby() => System.Threading.Tasks.Task.FromException(NativeCore.NoNativeObject());
    }
}
