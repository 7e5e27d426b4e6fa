using System.Linq;
using System.Runtime.Versioning;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace EvriLix.Shared.Helpers;

/// <summary>
/// Sets and looks up the AppUserModelID that Windows uses to group the app's windows and
/// notifications.
/// </summary>
[SupportedOSPlatform("windows6.1")]
public static class AppIdHelper
{
    public static void SetCurrentProcessAppId(string appId)
    {
        // Must run before any window is shown for the ID to take effect.
        PInvoke.SetCurrentProcessExplicitAppUserModelID(appId);
    }

    /// <summary>
    /// Resolves the installed package family name for consistent identity resolution.
    /// This fixes cases where MSIX packages use different format than expected.
    /// </summary>
    public static string? TryResolvePackageAumid(string packageName, string applicationId)
    {
        try
        {
            // An empty user SID means the current user's packages.
            var pm = new PackageManager();
            Package? package = pm.FindPackagesForUser(string.Empty)
                                 .FirstOrDefault(p => p.Id.Name == packageName);

            if (package is not null)
            {
                // AUMID format is PackageFamilyName!ApplicationId.
                return $"{package.Id.FamilyName}!{applicationId}";
            }
        }
        catch
        {
            // Fall back to constructed AUMID in caller
        }

        // Null when not installed as a package or when lookup fails; callers build the ID
        // themselves.
        return null;
    }
}
