/*
 * Writes 256 bytes of 0xCC past the end of a 32-byte unmanaged block, corrupting the native heap,
 * then frees a second block allocated beside it.
 */
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Diagnostics;

public static class DebugCrashTriggers
{
    public static unsafe void TriggerHeapCorruption()
    {
        var ptr = Marshal.AllocHGlobal(32);
        var other = Marshal.AllocHGlobal(32);

        var p = (byte*)ptr;
        for (var i = 0; i < 256; i++)
        {
            p[32 + i] = 0xCC; // overwrite heap metadata adjacent to the allocation
        }

        // Only the second block is released; ptr is never freed.
        Marshal.FreeHGlobal(other);
    }
}
