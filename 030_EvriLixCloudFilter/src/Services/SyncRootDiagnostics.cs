/*
 * Runs a fixed series of read-only checks on a folder and on the app's own resources and logs each
 * finding, to help trace why a sync root registration fails. DiagnoseFolderIssuesAsync is the only
 * entry point and calls the checks in a set order. Each check writes its own section header and
 * catches its own exceptions, so one failing check still lets the later ones run. Paths and
 * account names go through RedactPath before logging, which replaces the current user name with
 * "<user>".
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Windows.Management.Deployment;
using Microsoft.Win32;

namespace EvriLix.CloudFilter.Services;

/// <summary>
/// Comprehensive diagnostic service for sync root registration issues.
/// Helps identify permission problems, missing resources, and WinRT access issues.
/// </summary>
public static class SyncRootDiagnostics
{
    /// <summary>
    /// Performs comprehensive diagnostics on a folder path for sync root registration issues.
    /// </summary>
    /// <param name="folderPath">The folder path to diagnose.</param>
    /// <param name="logger">Logger instance for output.</param>
    public static async Task DiagnoseFolderIssuesAsync(string folderPath, ILogger logger)
    {
        // Every helper below catches its own exceptions, so this handler only sees failures that
        // happen outside them, such as in the logging calls made here.
        try
        {
            logger.LogInformation("=== SYNC ROOT FOLDER DIAGNOSTIC START ===");
            logger.LogInformation("Target Path: `{FolderPath}`", RedactPath(folderPath));
            // IsProcessElevated also returns false when the check itself throws, so a False here
            // can mean the elevation check failed.
            logger.LogInformation("Process Elevated: {IsElevated}", IsProcessElevated());

            // The checks run in order: file system, attributes, ACLs, reparse point, registry,
            // WinRT, parent folder, icon, package. Only the WinRT check is awaited. The rest run
            // synchronously on the calling thread.
            DiagnoseBasicFileSystem(folderPath, logger);
            DiagnoseDetailedAttributes(folderPath, logger);
            DiagnoseNTFSPermissions(folderPath, logger);
            DiagnoseReparsePoints(folderPath, logger);
            DiagnoseSyncRootRegistration(folderPath, logger);
            await DiagnoseWinRTAccess(folderPath, logger);
            DiagnoseParentDirectory(folderPath, logger);
            DiagnoseIconResource(logger);
            DiagnoseSparsePackage(logger);

            logger.LogInformation("=== FOLDER DIAGNOSTIC END ===");
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed during folder diagnosis.");
        }
    }

    /// <summary>
    /// Diagnoses basic file system properties of the folder.
    /// </summary>
    private static void DiagnoseBasicFileSystem(string folderPath, ILogger logger)
    {
        logger.LogInformation("--- Basic File System ---");

        try
        {
            logger.LogInformation("Directory Exists: {Exists}", Directory.Exists(folderPath));

            // Directory.Exists is false for a missing path, a file path or a path the process
            // can't query. This section and the attribute, ACL and reparse sections then log only
            // their headers.
            if (Directory.Exists(folderPath))
            {
                var dirInfo = new DirectoryInfo(folderPath);
                logger.LogInformation("Creation Time: {CreationTime}", dirInfo.CreationTime);
                logger.LogInformation("Last Write Time: {LastWriteTime}", dirInfo.LastWriteTime);
                logger.LogInformation("Attributes: {Attributes}", dirInfo.Attributes);

                // This inner try keeps an enumeration failure, such as access denied on listing,
                // from hiding the timestamps and attributes already logged above.
                try
                {
                    // GetFiles with no pattern counts only files directly in the folder.
                    // Subfolders and files inside them are not counted.
                    var files = Directory.GetFiles(folderPath);
                    logger.LogInformation("File Count: {FileCount}", files.Length);
                }
                catch (Exception ex)
                {
                    // Only the message is logged here, with no stack trace, unlike the top-level
                    // handler.
                    logger.LogError("Failed to enumerate files: " + ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Basic file system check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Diagnoses NTFS permissions and ownership.
    /// </summary>
    private static void DiagnoseNTFSPermissions(string folderPath, ILogger logger)
    {
        logger.LogInformation("--- NTFS Permissions ---");

        try
        {
            if (Directory.Exists(folderPath))
            {
                var dirInfo = new DirectoryInfo(folderPath);
                var dirSecurity = dirInfo.GetAccessControl();

                // GetOwner translates the owner SID to an account name. If that translation
                // throws, the catch below ends this whole section, so no rules are logged.
                logger.LogInformation("Owner: " + RedactPath(dirSecurity.GetOwner(typeof(NTAccount))?.ToString()));
                // Passing true, true includes both explicit and inherited rules. This count
                // matches the number of Rule lines logged by the loop below.
                logger.LogInformation("Access Rules Count: {RuleCount}", dirSecurity.GetAccessRules(true, true, typeof(NTAccount)).Count);

                var identity = WindowsIdentity.GetCurrent();
                // identity.User is a SecurityIdentifier, logged in its SID string form. It holds
                // no account name, so it is not redacted.
                logger.LogInformation("Current User SID: {UserSid}", identity.User);

                // Log detailed access rules
                var rules = dirSecurity.GetAccessRules(true, true, typeof(NTAccount));
                foreach (FileSystemAccessRule rule in rules)
                {
                    // One line is written per access control entry. Identity names such as
                    // DOMAIN\name are redacted because they can contain the user name.
                    logger.LogInformation("Rule: {IdentityReference} - {Rights} - {AccessControlType}",
                        RedactPath(rule.IdentityReference.ToString()), rule.FileSystemRights, rule.AccessControlType);
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError("NTFS permissions check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Diagnoses reparse points and special file system features.
    /// </summary>
    private static void DiagnoseReparsePoints(string folderPath, ILogger logger)
    {
        logger.LogInformation("--- Reparse Points ---");

        try
        {
            if (Directory.Exists(folderPath))
            {
                var dirInfo = new DirectoryInfo(folderPath);
                // This applies the same bit test as HasAttribute. The detailed-attributes section
                // has already logged this flag once.
                var hasReparsePoint = (dirInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
                logger.LogInformation("Has Reparse Point: {HasReparsePoint}", hasReparsePoint);
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Reparse point check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Diagnoses sync root registration state.
    /// </summary>
    private static void DiagnoseSyncRootRegistration(string folderPath, ILogger logger)
    {
        logger.LogInformation("--- Sync Root Registration ---");

        try
        {
            // OpenSubKey with one argument opens the key read-only. If the key is absent it
            // returns null, and the section logs nothing beyond its header.
            using var syncRootKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\SyncRootManager");

            if (syncRootKey != null)
            {
                var subkeyNames = syncRootKey.GetSubKeyNames();
                // Each subkey is one registration. Its "Path" value is compared with the target
                // folder below.
                logger.LogInformation("Registered Sync Roots Count: {Count}", subkeyNames.Length);

                foreach (var subkey in subkeyNames)
                {
                    using var currentKey = syncRootKey.OpenSubKey(subkey);
                    // A subkey that can't be opened, for example one deleted after the names were
                    // listed, gives null and is skipped.
                    if (currentKey != null)
                    {
                        var registeredPath = currentKey.GetValue("Path") as string;
                        logger.LogInformation("Registered Path: `{RegisteredPath}` (Key: `{Subkey}`)", RedactPath(registeredPath), subkey);

                        // Both sides go through GetFullPath and are compared case-insensitively.
                        // For example, "C:\Data\..\Sync" matches "c:\sync". Trailing separators
                        // are kept, so "C:\Sync\" and "C:\Sync" do not match. A registry path that
                        // GetFullPath rejects throws, and that ends the loop through the catch
                        // below.
                        if (!string.IsNullOrEmpty(registeredPath) &&
                            string.Equals(Path.GetFullPath(registeredPath), Path.GetFullPath(folderPath), StringComparison.OrdinalIgnoreCase))
                        {
                            // This is logged as a warning so the match stands out among the
                            // Information lines. The values that follow are read from the matching
                            // key only.
                            logger.LogWarning("FOUND MATCHING REGISTRATION: `" + subkey + "`");
                            logger.LogInformation("  DisplayName: `{DisplayName}`", currentKey.GetValue("DisplayName"));
                            logger.LogInformation("  IconPath: `" + RedactPath(currentKey.GetValue("IconPath")?.ToString()) + "`");
                            logger.LogInformation("  ProviderId: `{ProviderId}`", currentKey.GetValue("ProviderId"));
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Sync root registration check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Tests WinRT StorageFolder access (the most critical test).
    /// </summary>
    private static async Task DiagnoseWinRTAccess(string folderPath, ILogger logger)
    {
        logger.LogInformation("--- WinRT StorageFolder Access ---");

        try
        {
            // The stopwatch times only the GetFolderFromPathAsync call. It is stopped only on
            // success, so an elapsed time appears only for a successful lookup.
            var sw = Stopwatch.StartNew();

            var storageFolder = await Windows.Storage.StorageFolder.GetFolderFromPathAsync(folderPath);
            sw.Stop();

            logger.LogInformation("SUCCESS: Got StorageFolder in {ElapsedMs}ms", sw.ElapsedMilliseconds);
            logger.LogInformation("StorageFolder Name: `" + RedactPath(storageFolder.Name) + "`");
            logger.LogInformation("StorageFolder Path: `" + RedactPath(storageFolder.Path) + "`");
        }
        catch (UnauthorizedAccessException ex)
        {
            logger.LogError("UnauthorizedAccessException: " + ex.Message);
            // X8 prints the HResult as eight hex digits in two's complement. For example,
            // -2147024891 is logged as 0x80070005.
            logger.LogError("HResult: 0x{HResult:X8}", ex.HResult);
        }
        catch (Exception ex)
        {
            // Any non-access exception lands here with its type name, so errors such as
            // FileNotFoundException or ArgumentException can still be told apart.
            logger.LogError("Other Exception: " + ex.GetType().Name + " - " + ex.Message);
            logger.LogError("HResult: 0x{HResult:X8}", ex.HResult);
        }
    }

    /// <summary>
    /// Checks parent directory properties.
    /// </summary>
    private static void DiagnoseParentDirectory(string folderPath, ILogger logger)
    {
        logger.LogInformation("--- Parent Directory ---");

        try
        {
            // GetDirectoryName returns null for a root such as "C:\", which skips the section.
            // With a trailing separator, "C:\Sync\" gives "C:\Sync", the folder itself, not its
            // parent.
            var parentPath = Path.GetDirectoryName(folderPath);
            if (!string.IsNullOrEmpty(parentPath))
            {
                logger.LogInformation("Parent Path: `" + RedactPath(parentPath) + "`");
                logger.LogInformation("Parent Exists: {Exists}", Directory.Exists(parentPath));

                if (Directory.Exists(parentPath))
                {
                    var parentInfo = new DirectoryInfo(parentPath);
                    logger.LogInformation("Parent Attributes: {Attributes}", parentInfo.Attributes);
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Parent directory check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Checks icon file existence.
    /// </summary>
    private static void DiagnoseIconResource(ILogger logger)
    {
        logger.LogInformation("--- Icon Resource ---");

        try
        {
            var versionPath = EvriLix.Shared.Core.Helpers.AppPathHelper.VERSION_PATH;
            var wrapperPath = EvriLix.Shared.Core.Helpers.AppPathHelper.WRAPPER_PATH;
            var entryAssemblyPath = Path.Combine(versionPath, "DalneRio.dll");
            var wrapperExePath = Path.Combine(wrapperPath, "EvriLix.exe");

            logger.LogInformation("Version Path: `" + RedactPath(versionPath) + "`");
            logger.LogInformation("Wrapper Path: `" + RedactPath(wrapperPath) + "`");
            logger.LogInformation("Entry Assembly Exists: {Exists} (`{EntryAsmPath}`)", File.Exists(entryAssemblyPath), RedactPath(entryAssemblyPath));
            logger.LogInformation("Wrapper Exe Exists: {Exists} (`{WrapperExePath}`)", File.Exists(wrapperExePath), RedactPath(wrapperExePath));

            // The wrapper executable is used when it exists, otherwise the DLL. So the
            // missing-icon warning below fires only when neither file exists.
            var iconSourcePath = File.Exists(wrapperExePath) ? wrapperExePath : entryAssemblyPath;
            // The ",0" suffix selects icon index 0 in the file, e.g. "<wrapper>\EvriLix.exe,0".
            var iconResource = $"{iconSourcePath},0";

            logger.LogInformation("Resolved Icon Resource: `" + RedactPath(iconResource) + "`");
            // The existence check uses the file path without the ",0" index suffix.
            logger.LogInformation("Icon File Exists: {Exists}", File.Exists(iconSourcePath));

            if (!File.Exists(iconSourcePath))
            {
                logger.LogWarning("ICON FILE MISSING - This will cause Register() to throw FileNotFoundException!");
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Icon resource check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Checks sparse package installation.
    /// </summary>
    private static void DiagnoseSparsePackage(ILogger logger)
    {
        logger.LogInformation("--- Sparse Package ---");

        try
        {
            // Packages are matched by exact, case-sensitive equality with Id.Name.
            var packageName = "BrareVan.EvriLix";
            logger.LogInformation("Expected Package Name: " + packageName);

            // All packages returned for the user are scanned. FirstOrDefault keeps the first match
            // and ignores any later ones.
            var package = new PackageManager().FindPackagesForUser("").FirstOrDefault(p => p.Id.Name == packageName);

            if (package != null)
            {
                logger.LogInformation("Package Found: " + package.Id.FullName);
                logger.LogInformation("Package Family: " + package.Id.FamilyName);
                logger.LogInformation("Install Location: `" + RedactPath(package.InstalledLocation?.Path) + "`");
                // OK is logged as the negation of Status.NotAvailable.
                logger.LogInformation("Package Status: OK={OK}, Tampered={Tampered}", !package.Status.NotAvailable, package.Status.PackageOffline);
            }
            else
            {
                logger.LogWarning("SPARSE PACKAGE NOT REGISTERED - This will cause Register() to fail!");
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Sparse package check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Checks if the current process is running with administrator privileges.
    /// </summary>
    private static bool IsProcessElevated()
    {
        try
        {
            // The identity is disposed when this method returns. IsInRole reads the process token,
            // so under UAC an administrator account that is not elevated reports false.
            using var currentIdentity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(currentIdentity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            // Any failure while reading the token is reported as not elevated rather than stopping
            // the diagnostics.
            return false;
        }
    }

    /// <summary>
    /// Diagnoses detailed file attributes that may affect WinRT access.
    /// </summary>
    private static void DiagnoseDetailedAttributes(string folderPath, ILogger logger)
    {
        logger.LogInformation("--- Detailed File Attributes ---");

        try
        {
            if (Directory.Exists(folderPath))
            {
                var dirInfo = new DirectoryInfo(folderPath);
                var attrs = dirInfo.Attributes;

                // The same value is logged twice, in decimal and in hex. For example, Directory
                // plus Hidden is 16 + 2 = 18, logged as "18 (0x12)".
                logger.LogInformation("Raw Attributes Value: {AttributesInt} (0x{AttributesHex:X})", (int)attrs, (int)attrs);

                // Check each attribute individually
                logger.LogInformation("Archive: {HasArchive}", HasAttribute(attrs, FileAttributes.Archive));
                // Each flag is tested on its own through HasAttribute, so several lines can be
                // True at once.
                logger.LogInformation("Compressed: {HasCompressed}", HasAttribute(attrs, FileAttributes.Compressed));
                logger.LogInformation("Device: {HasDevice}", HasAttribute(attrs, FileAttributes.Device));
                logger.LogInformation("Directory: {HasDirectory}", HasAttribute(attrs, FileAttributes.Directory));
                logger.LogInformation("Encrypted: {HasEncrypted}", HasAttribute(attrs, FileAttributes.Encrypted));
                logger.LogInformation("Hidden: {HasHidden}", HasAttribute(attrs, FileAttributes.Hidden));
                logger.LogInformation("IntegrityStream: {HasIntegrityStream}", HasAttribute(attrs, FileAttributes.IntegrityStream));
                logger.LogInformation("Normal: {HasNormal}", HasAttribute(attrs, FileAttributes.Normal));
                logger.LogInformation("NoScrubData: {HasNoScrubData}", HasAttribute(attrs, FileAttributes.NoScrubData));
                logger.LogInformation("NotContentIndexed: {HasNotContentIndexed}", HasAttribute(attrs, FileAttributes.NotContentIndexed));
                logger.LogInformation("Offline: {HasOffline}", HasAttribute(attrs, FileAttributes.Offline));
                logger.LogInformation("ReadOnly: {HasReadOnly}", HasAttribute(attrs, FileAttributes.ReadOnly));
                logger.LogInformation("ReparsePoint: {HasReparsePoint}", HasAttribute(attrs, FileAttributes.ReparsePoint));
                logger.LogInformation("SparseFile: {HasSparseFile}", HasAttribute(attrs, FileAttributes.SparseFile));
                logger.LogInformation("System: {HasSystem}", HasAttribute(attrs, FileAttributes.System));
                logger.LogInformation("Temporary: {HasTemporary}", HasAttribute(attrs, FileAttributes.Temporary));

                // The warning fires when either Hidden or System is set, not only when both are.
                if (HasAttribute(attrs, FileAttributes.Hidden) || HasAttribute(attrs, FileAttributes.System))
                {
                    logger.LogWarning("HIDDEN/SYSTEM FOLDER - This might affect WinRT access!");
                }

                if (HasAttribute(attrs, FileAttributes.Offline))
                {
                    logger.LogWarning("OFFLINE ATTRIBUTE - Cloud storage related issue!");
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError("Detailed attributes check failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns null for null input. Otherwise it replaces every occurrence of the current user
    /// name, ignoring case, with "&lt;user&gt;". For user "dev", "C:\Users\Dev\Sync" becomes
    /// "C:\Users\&lt;user&gt;\Sync". Matching is by substring, so the name is replaced inside
    /// longer path segments too.
    /// </summary>
    private static string? RedactPath(string? value)
    {
        if (value == null)
            return null;

        var userName = Environment.UserName;
        // This guard is needed because string.Replace throws ArgumentException when the value to
        // replace is empty.
        if (string.IsNullOrEmpty(userName))
            return value;

        return value.Replace(userName, "<user>", StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasAttribute(FileAttributes attributes, FileAttributes flag)
    {
        // Returns true only when every bit of flag is set. For the single-bit FileAttributes
        // values used here, that means the one flag is present.
        return (attributes & flag) == flag;
    }
}
