/*
 * Sends a shell change notification for one path, or a pair of paths, so Explorer refreshes its
 * view. The LocalPath overload skips paths the shell cannot take and forwards to the string
 * overload, which pins the strings and calls SHChangeNotify with wide-character path flags.
 */
using Windows.Win32;
using Windows.Win32.UI.Shell;
using EvriLix.Shared.Data;
using static Windows.Win32.UI.Shell.SHCNE_ID;
using static Windows.Win32.UI.Shell.SHCNF_FLAGS;

namespace EvriLix.Shared;

public static class ShellChangeNotify
{
    public static void NotifyChange(SHCNE_ID type, LocalPath path, LocalPath? secondPath = null, bool recursive = false)
    {
        if (path.IsTooLongForShell || secondPath is {IsTooLongForShell: true})
            return; // Avoid exceptions within the ShellChangeNotify, but continue with app flow.

        NotifyChange(type, path.ToString(), secondPath?.ToString(), recursive);
    }

    public static unsafe void NotifyChange(SHCNE_ID type, string path, string? secondPath = null, bool recursive = false)
    {
        SHCNF_FLAGS flags = SHCNF_PATHW;

        if (recursive)
            flags |= SHCNF_NOTIFYRECURSIVE;

        // A null secondPath pins to a null pointer, so a single-path notification passes no second
        // item.
        fixed (char* pathPtr = path)
        fixed (char* secondPathPtr = secondPath)
            PInvoke.SHChangeNotify(type, flags, pathPtr, secondPathPtr);
    }
}
