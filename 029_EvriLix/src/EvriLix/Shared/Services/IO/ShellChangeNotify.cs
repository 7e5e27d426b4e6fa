/*
 * Tells the shell that the item at a path changed. A null secondPath is pinned as a null pointer,
 * which suits events that take only one path.
 */
using Windows.Win32;
using Windows.Win32.UI.Shell;

namespace EvriLix.Shared.Services.IO;

public static class ShellChangeNotify
{
    public static unsafe void NotifyChange(SHCNE_ID type, string path, string secondPath = null)
    {
        fixed (char* pPath = path)
        fixed (char* pSecondPath = secondPath)
        {
            PInvoke.SHChangeNotify(type, SHCNF_FLAGS.SHCNF_PATHW, pPath, pSecondPath);
        }
    }
}
