namespace EvriLix.Shared;

using EvriLix.Resources;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Shell;

/// <summary>
/// Marks a protected folder with the lock icon through a desktop.ini file that Explorer reads.
/// </summary>
public class ShellIconHelper
{
    private const string InfoSection = ".ShellClassInfo";
    private const string IconResource = "IconResource";

    public static void SetFolderIcon(string folderPath)
    {
        string folderConfig = Path.Combine(folderPath, "desktop.ini");
        // An existing desktop.ini is never touched, so a folder that already has one keeps its
        // current icon and attributes.
        if (File.Exists(folderConfig))
        {
            // File already exists -> return without action.
            return;
        }

        // Icon resource value is the assembly path plus a negative resource id, which Explorer
        // reads as a resource id rather than an index.
        string value = $"{typeof(Images).Assembly.Location},-{Images.LockedFolder}";

        if (!PInvoke.WritePrivateProfileString(InfoSection, IconResource, value, folderConfig))
        {
            // A failed write throws before any attribute is changed, so the folder is left
            // unmarked.
            throw Win32Marshal.GetExceptionForLastWin32Error();
        }

        // Hide desktop.ini as a system file.
        File.SetAttributes(folderConfig, FileAttributes.Hidden | FileAttributes.System);

        // '; Change Shell attributes of the folder, so that Windows Explorer rereads desktop.ini.'
        var folder = new DirectoryInfo(folderPath);
        // Explorer only honours desktop.ini on folders with the ReadOnly or System attribute set.
        folder.Attributes |= FileAttributes.ReadOnly;

        // Tells the shell the folder changed so the new icon shows without a manual refresh.
        ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEITEM, folderPath);
    }
}
