/*
 * Sets the process's explicit AppUserModelID, and builds a packaged app's ID by matching installed
 * packages by name. It prefers a package not in development mode and joins that package's family
 * name and the application ID with "!".
 */
using Windows.ApplicationModel;
using Windows.Management.Deployment;

namespace EvriLix.Shared;

public static class AppIdHelper
{
    public static void SetCurrentProcessAppId(string appId) => Windows.Win32.PInvoke.SetCurrentProcessExplicitAppUserModelID(appId);

    public static string? TryResolvePackageAumid(string packageName, string applicationId)
    {
        try
        {
            IReadOnlyList<Package> packages = new PackageManager()
                .FindPackagesForUser("")
                .Where(p => p.Id.Name == packageName)
                .ToList();

            if (SelectPackage(packages) is { } package)
            {
                return $"{package.Id.FamilyName}!{applicationId}";
            }
        }
        catch
        {
            // Ignored.
        }

        // Reached when no package matches or when any step throws, since the catch swallows every
        // exception.
        return null;
    }

    private static Package? SelectPackage(IReadOnlyList<Package> packages) =>
        packages.FirstOrDefault(p => !p.IsDevelopmentMode) ??
        packages.FirstOrDefault();
}
