/*
 * Gives a folder a custom Explorer icon. It writes a desktop.ini that points at an icon resource
 * in the assembly containing Images, hides that file and marks the folder read-only so that
 * Explorer honours it. It then asks the shell to refresh the folder. A folder that already has a
 * desktop.ini is left untouched.
 */
using System.IO;
using System.Runtime.Versioning;
using Windows.Win32;
using Windows.Win32.UI.Shell;
using EvriLix.Resources.Pictures;
using EvriLix.Shared.Services.IO;

namespace EvriLix.Shared.Helpers;

[SupportedOSPlatform("windows6.1")]
public class ShellIconHelper
{
    private const string InfoSection = ".ShellClassInfo";
    private const string IconResource = "IconResource";

    public static void SetFolderIcon(string folderPath)
    {
        var iniPath = Path.Combine(folderPath, "desktop.ini");
        if (!File.Exists(iniPath))
        {
            // The negative number after the comma selects the icon by resource ID rather than by
            // its position in the file.
            var iconValue = $"{typeof(Images).Assembly.Location},-{104}";
            if (!PInvoke.WritePrivateProfileString(InfoSection, IconResource, iconValue, iniPath))
            {
                // Throws before any attribute is changed, so a failed write leaves the folder as
                // it was.
                throw Win32Marshal.GetExceptionForLastWin32Error();
            }

            // set desktop.ini hidden
            File.SetAttributes(iniPath, FileAttributes.Hidden | FileAttributes.System);

            // Set the folder as read-only
            var folder = new DirectoryInfo(folderPath);
            folder.Attributes |= FileAttributes.ReadOnly;

            // Refresh folder icon
            ShellChangeNotify.NotifyChange(SHCNE_ID.SHCNE_UPDATEITEM, folderPath);
        }
    }
}
