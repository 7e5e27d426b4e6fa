/*
 * Adds and removes deny entries in the access control lists of folders and files, and reads them
 * back for diagnostics. Each modifier reads the current DACL first and returns without writing
 * when it already holds the requested state (the migration rules are the exception). The view-only
 * methods act on ACEs for the current user and write through an open handle. The others act on
 * ACEs for the world SID on an existing directory's path. The read-only methods collect deny ACEs
 * and attributes to explain why an entry can't be changed, for a single path or across a subtree.
 */
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32.SafeHandles;
using EvriLix.Shared.Data;
using EvriLix.Shared.Utility.Handles;
using Windows.Win32;
using Windows.Win32.Security;
using DenyAudience = EvriLix.Shared.Services.IO.DenyAudience;

namespace EvriLix.Shared;

/// <summary>
/// Helper class for managing ACL (Access Control List) permissions for EvriLix folders.
/// </summary>
public static partial class AclHelper
{
    /// <summary>
    /// On a directory, CreateFiles adds files and AppendData adds subdirectories, so denying both
    /// blocks new children of either kind.
    /// </summary>
    private const FileSystemRights CHILD_ITEM_CREATION_RIGHTS =
        FileSystemRights.CreateFiles | FileSystemRights.AppendData;
    /// <summary>
    /// The mask both written and checked by the deny-all pair; ModifyAllAccess compares existing
    /// world denies against exactly this set.
    /// </summary>
    private const FileSystemRights ALL_ACCESS_RIGHTS =
        FileSystemRights.ListDirectory | FileSystemRights.CreateFiles
                                       | FileSystemRights.AppendData
                                       | FileSystemRights.WriteExtendedAttributes | FileSystemRights.ExecuteFile
                                       | FileSystemRights.DeleteSubdirectoriesAndFiles
                                       | FileSystemRights.WriteAttributes | FileSystemRights.Delete;

    /// <summary>
    /// Inherited by subfolders and files, so it stops the world principal deleting the folder or
    /// anything beneath it. IsDeleteDenied looks for this kind of inherited deny.
    /// </summary>
    private static readonly FileSystemAccessRule _migrationRule =
        new(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.Delete,
            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
            PropagationFlags.None,
            AccessControlType.Deny);

    /// <summary>
    /// Container-only inheritance passes this deny to subfolders but not to files, where the same
    /// bits mean WriteData and AppendData, so existing files stay writable while no new children
    /// can be created.
    /// </summary>
    private static readonly FileSystemAccessRule _migrationRuleForFiles =
        new(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            FileSystemRights.CreateFiles | FileSystemRights.AppendData,
            InheritanceFlags.ContainerInherit,
            PropagationFlags.None,
            AccessControlType.Deny);

    /// <summary>
    /// With no inheritance flags this applies to the folder itself, so its subfolders can still
    /// receive new items.
    /// </summary>
    private static readonly FileSystemAccessRule _childItemCreationRule =
        new(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            CHILD_ITEM_CREATION_RIGHTS,
            InheritanceFlags.None,
            PropagationFlags.None,
            AccessControlType.Deny);

    /// <summary>
    /// Inherited by all descendants, so the whole subtree carries the deny.
    /// </summary>
    private static readonly FileSystemAccessRule _denyAllRule =
        new(
            new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            ALL_ACCESS_RIGHTS,
            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
            PropagationFlags.None,
            AccessControlType.Deny);

    /// <summary>
    /// Resolved on first use and then cached for the process; it throws only at that first use if
    /// the token has no user SID.
    /// </summary>
    private static readonly Lazy<SecurityIdentifier> _currentUserSid =
        new(() => WindowsIdentity.GetCurrent().User
                  ?? throw new InvalidOperationException(
                      "The process token carries no user SID, so no per-user ACE can be written."));

    // Rights withheld from view-only files and directories.
    private const FileSystemRights VIEW_ONLY_FILE_DENY =
        FileSystemRights.CreateFiles | FileSystemRights.AppendData | FileSystemRights.Delete;

    /// <summary>
    /// Adds DeleteSubdirectoriesAndFiles to the file set so the directory's contents can't be
    /// removed through it either.
    /// </summary>
    private const FileSystemRights VIEW_ONLY_DIRECTORY_DENY =
        FileSystemRights.CreateFiles | FileSystemRights.AppendData | FileSystemRights.DeleteSubdirectoriesAndFiles
                                     | FileSystemRights.Delete;

    /// <summary>
    /// Denies creation of new files and directories under the specified folder.
    /// </summary>
    public static void DenyChildItemCreation(LocalPath path)
    {
        // ForWin32 turns the LocalPath into the string form that the overload below passes to the
        // directory APIs.
        DenyChildItemCreation(path.ForWin32());
    }

    public static void DenyChildItemCreation(string path)
    {
        ModifyChildItemCreation(path, denyChildItemCreation: true);
    }

    public static void AllowChildItemCreation(LocalPath path)
    {
        AllowChildItemCreation(path.ForWin32());
    }

    public static void AllowChildItemCreation(string path)
    {
        ModifyChildItemCreation(path, denyChildItemCreation: false);
    }

    /// <summary>
    /// Common implementation for adding or removing the child-item-creation deny rule.
    /// </summary>
    private static void ModifyChildItemCreation(string path, bool denyChildItemCreation)
    {
        // A missing directory is skipped silently rather than raising.
        if (!Directory.Exists(path))
        {
            return;
        }

        var dirInfo = new DirectoryInfo(path);
        var directorySecurity = dirInfo.GetAccessControl();
        // Only explicit, non-inheritable world denies are counted here; see the helper below.
        var existingRights = GetDeniedChildItemCreationRights(directorySecurity);

        // Skip the syscall when the DACL already holds the requested state.
        if (denyChildItemCreation && existingRights == CHILD_ITEM_CREATION_RIGHTS)
        {
            return;
        }
        if (!denyChildItemCreation && existingRights == 0)
        {
            return;
        }

        if (denyChildItemCreation)
        {
            // If a partial deny already exists, for example CreateFiles alone, the check above
            // doesn't match and this adds the full set.
            directorySecurity.AddAccessRule(_childItemCreationRule);
        }
        else
        {
            // Removal drops only the rights of the matching ACE, so unrelated world denies stay in
            // place.
            directorySecurity.RemoveAccessRule(_childItemCreationRule);
        }

        dirInfo.SetAccessControl(directorySecurity);
    }

    /// <summary>
    /// The child-item-creation rights the DACL denies the world principal through explicit
    /// non-inheritable ACEs. Zero means none of them is denied.
    /// </summary>
    private static FileSystemRights GetDeniedChildItemCreationRights(FileSystemSecurity security)
    {
        // Only ACEs shaped like _childItemCreationRule count, so an inheritable deny does not
        // stand in for it.
        var denied = ExplicitWorldDenyRights(security, nonInheritableOnly: true);
        // Masking keeps other denied rights, such as Delete from the deny-all rule, from affecting
        // the comparison.
        return denied & CHILD_ITEM_CREATION_RIGHTS;
    }

    /// <summary>
    /// The rights denied to the world principal by ACEs this object carries
    /// itself; with nonInheritableOnly, by those of them that no child inherits.
    /// </summary>
    private static FileSystemRights ExplicitWorldDenyRights(FileSystemSecurity security, bool nonInheritableOnly = false)
    {
        // Inherited ACEs are excluded, so a deny that arrives from a parent never counts as set on
        // this object.
        var world = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        var denied = (FileSystemRights)0;
        var rules = security.GetAccessRules(includeExplicit: true,
                                            includeInherited: false,
                                            typeof(SecurityIdentifier));
        foreach (FileSystemAccessRule rule in rules)
        {
            if (rule.AccessControlType == AccessControlType.Deny &&
                (!nonInheritableOnly || rule.InheritanceFlags == InheritanceFlags.None) &&
                world.Equals(rule.IdentityReference))
            {
                // Rights from every matching ACE are OR-ed.
                denied |= rule.FileSystemRights;
            }
        }
        return denied;
    }

    /// <summary>
    /// The rights withheld from view-only access.
    /// </summary>
    public static FileSystemRights ViewOnlyDenyRights(bool isDirectory)
    {
        // Used both for writing the deny and for masking what is read back, so reads and writes
        // compare the same rights.
        return isDirectory ? VIEW_ONLY_DIRECTORY_DENY : VIEW_ONLY_FILE_DENY;
    }

    /// <summary>
    /// The view-only rights currently denied to the current user on the path;
    /// zero when the path does not exist.
    /// </summary>
    public static FileSystemRights ReadViewOnlyDeniedRights(string path, bool isDirectory)
    {
        FileSystemSecurity security;
        try
        {
            // Only the Access section is requested, which holds the DACL.
            security = isDirectory
                ? new DirectoryInfo(path).GetAccessControl(AccessControlSections.Access)
                : new FileInfo(path).GetAccessControl(AccessControlSections.Access);
        }
        catch (FileNotFoundException)
        {
            return 0;
        }
        catch (DirectoryNotFoundException)
        {
            return 0;
        }

        // Example: for a file whose only user deny is Delete, this returns Delete, which is not
        // the full view-only set.
        return DeniedRightsForCurrentUser(security) & ViewOnlyDenyRights(isDirectory);
    }

    /// <summary>
    /// Targets the open handle rather than its path.
    /// </summary>
    public static bool SetViewOnlyDeny(SafeHandle handle, bool isDirectory, bool denied)
    {
        // Reads through the handle rather than the path so the read and the later write go to the
        // same object.
        var rights = ViewOnlyDenyRights(isDirectory);
        var security = ReadSecurityThroughHandle(handle, isDirectory);
        // The target denied mask: every view-only right when denying, zero when lifting.
        var grantedRights = denied ? rights : 0;

        // Returns false without writing when the current rights already equal the target. For a
        // file with only Delete denied and denied true, the result is Delete rather than the full
        // set, so the rule is added.
        if ((DeniedRightsForCurrentUser(security) & rights) == grantedRights)
        {
            return false;
        }

        var rule = new FileSystemAccessRule(
            _currentUserSid.Value, rights, InheritanceFlags.None,
            PropagationFlags.None, AccessControlType.Deny);
        if (denied)
        {
            security.AddAccessRule(rule);
        }
        else
        {
            security.RemoveAccessRule(rule);
        }

        // Only the DACL part of the descriptor is written; see WriteDaclThroughHandle.
        WriteDaclThroughHandle(handle, security.GetSecurityDescriptorBinaryForm());
        // True means the DACL was changed.
        return true;
    }

    /// <summary>
    /// Opens the path and applies the view-only deny through its handle.
    /// </summary>
    public static bool SetViewOnlyDeny(string path, bool isDirectory, bool denied)
    {
        var grantedRights = denied ? ViewOnlyDenyRights(isDirectory) : 0;
        // This path-based check avoids opening a handle when nothing needs to change.
        if (ReadViewOnlyDeniedRights(path, isDirectory) == grantedRights)
        {
            return false;
        }

        // ReadControl and WriteDac are the access rights the handle overload needs to read and
        // rewrite the DACL. Sharing read, write and delete avoids conflicts with other open
        // handles.
        using var handle = new SafeWin32FileHandle(
            path,
            DesiredAccess.ReadControl | DesiredAccess.WriteDac,
            FileShare.ReadWrite | FileShare.Delete,
            false,
            true);

        return SetViewOnlyDeny((SafeFileHandle)handle, isDirectory, denied);
    }

    /// <summary>
    /// Denied rights on this object belonging to the current user's own explicit ACEs.
    /// </summary>
    private static FileSystemRights DeniedRightsForCurrentUser(FileSystemSecurity security)
    {
        // Throws InvalidOperationException when the token has no user SID.
        var user = _currentUserSid.Value;
        var denied = (FileSystemRights)0;
        // Only this object's own explicit ACEs count, so a deny inherited from a parent isn't
        // reported or removed here.
        var rules = security.GetAccessRules(includeExplicit: true,
                                            includeInherited: false,
                                            typeof(SecurityIdentifier));
        foreach (FileSystemAccessRule rule in rules)
        {
            if (rule.AccessControlType == AccessControlType.Deny &&
                user.Equals(rule.IdentityReference))
            {
                denied |= rule.FileSystemRights;
            }
        }
        return denied;
    }

    private static unsafe FileSystemSecurity ReadSecurityThroughHandle(SafeHandle handle, bool isDirectory)
    {
        // The first call passes no buffer so that it only reports the required size; a zero size
        // means the call failed.
        PInvoke.GetKernelObjectSecurity(
            handle, (uint)OBJECT_SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
            default, 0, out var required);
        if (required == 0)
        {
            throw new Win32Exception(Marshal.GetLastPInvokeError());
        }

        // The second call fills a buffer of exactly that size; pinning keeps it in place during
        // the native call.
        var descriptor = new byte[(int)required];
        fixed (byte* buffer = descriptor)
        {
            if (!PInvoke.GetKernelObjectSecurity(
                    handle,
                    (uint)OBJECT_SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
                    new PSECURITY_DESCRIPTOR(buffer),
                    required,
                    out _))
            {
                throw new Win32Exception(Marshal.GetLastPInvokeError());
            }
        }

        FileSystemSecurity security = isDirectory ? new DirectorySecurity() : new FileSecurity();
        // The descriptor holds only the DACL, so only the Access section is loaded into the
        // managed object.
        security.SetSecurityDescriptorBinaryForm(descriptor, AccessControlSections.Access);
        return security;
    }

    private static unsafe void WriteDaclThroughHandle(SafeHandle handle, byte[] securityDescriptor)
    {
        fixed (byte* buffer = securityDescriptor)
        {
            // Replaces only the DACL and leaves the owner, group and SACL as they are.
            if (!PInvoke.SetKernelObjectSecurity(
                    handle,
                    OBJECT_SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
                    new PSECURITY_DESCRIPTOR(buffer)))
            {
                throw new Win32Exception(Marshal.GetLastPInvokeError());
            }
        }
    }

    /// <summary>
    /// Deny every access (ListDirectory, CreateFiles, AppendData, and the attribute, extended-attribute,
    /// subtree-delete, and Delete rights) to the world principal.
    /// </summary>
    public static void DenyAllAccess(LocalPath path)
    {
        DenyAllAccess(path.ForWin32());
    }

    public static void DenyAllAccess(string path)
    {
        ModifyAllAccess(path, denyAll: true);
    }

    /// <summary>
    /// Remove the world-principal deny-all rule applied by <see cref="DenyAllAccess(string)"/>.
    /// </summary>
    public static void AllowAllAccess(LocalPath path)
    {
        AllowAllAccess(path.ForWin32());
    }

    public static void AllowAllAccess(string path)
    {
        ModifyAllAccess(path, denyAll: false);
    }

    /// <summary>
    /// Common implementation for adding or removing the world-principal deny-all rule.
    /// </summary>
    private static void ModifyAllAccess(string path, bool denyAll)
    {
        // A missing directory is skipped silently.
        if (!Directory.Exists(path))
        {
            return;
        }

        var dirInfo = new DirectoryInfo(path);
        var directorySecurity = dirInfo.GetAccessControl();

        // Unlike the child-item check, ACEs with any inheritance flags count here. If only the
        // migration rule's Delete rights are denied, the result is partial, so denying still adds
        // the full rule and allowing still removes it.
        var existingRights = ExplicitWorldDenyRights(directorySecurity) & ALL_ACCESS_RIGHTS;

        // Skip the syscall when the DACL already holds the requested state.
        if (denyAll && existingRights == ALL_ACCESS_RIGHTS)
        {
            return;
        }
        if (!denyAll && existingRights == 0)
        {
            return;
        }

        if (denyAll)
        {
            // The added ACE is inheritable, so the write propagates the deny to descendants.
            directorySecurity.AddAccessRule(_denyAllRule);
        }
        else
        {
            directorySecurity.RemoveAccessRule(_denyAllRule);
        }

        dirInfo.SetAccessControl(directorySecurity);
    }

    public static void ModifySecurityForMigration(LocalPath path, bool addRule)
    {
        ModifySecurityForMigration(path.ForWin32(), addRule);
    }

    public static void ModifySecurityForMigration(string path, bool addRule)
    {
        // There is no state check here: when the directory exists, the DACL is written even if the
        // rules are already present or already absent.
        if (Directory.Exists(path))
        {
            var dirInfo = new DirectoryInfo(path);
            var directorySecurity = dirInfo.GetAccessControl();

            if (addRule)
            {
                // Both rules are added or removed together, covering deletion across the subtree
                // and creation in subfolders.
                directorySecurity.AddAccessRule(_migrationRule);
                directorySecurity.AddAccessRule(_migrationRuleForFiles);
            }
            else
            {
                directorySecurity.RemoveAccessRule(_migrationRule);
                directorySecurity.RemoveAccessRule(_migrationRuleForFiles);
            }

            dirInfo.SetAccessControl(directorySecurity);
        }
    }

    /// <summary>
    /// Reads the read-only and system attributes and the relevant deny ACEs of a
    /// folder or file. Returns null when they cannot be read.
    /// </summary>
    public static AccessDiagnostics? ReadAccessDiagnostics(string path)
    {
        try
        {
            FileAttributes attributes;
            FileSystemSecurity security;

            // Directories are checked first, so a path is read as a directory whenever one exists
            // there.
            if (Directory.Exists(path))
            {
                var dirInfo = new DirectoryInfo(path);
                attributes = dirInfo.Attributes;
                security = dirInfo.GetAccessControl();
            }
            else if (File.Exists(path))
            {
                var fileInfo = new FileInfo(path);
                attributes = fileInfo.Attributes;
                security = fileInfo.GetAccessControl();
            }
            else
            {
                // The false first argument marks a path that doesn't exist; it differs from null,
                // which means the read failed.
                return new AccessDiagnostics(false, false, false,
                                             Array.Empty<DenyAce>());
            }

            return new AccessDiagnostics(
                true,
                attributes.HasFlag(FileAttributes.ReadOnly),
                attributes.HasFlag(FileAttributes.System),
                CollectRelevantDenyAces(security));
        }
        catch (Exception)
        {
            // Any failure, including access denied while reading the ACL, becomes null rather than
            // an exception.
            return null;
        }
    }

    /// <summary>
    /// Deny ACEs, explicit or inherited, aimed at Everyone or at the current user.
    /// </summary>
    private static IReadOnlyList<DenyAce> CollectRelevantDenyAces(
        FileSystemSecurity security)
    {
        var denyList = new List<DenyAce>();
        // Inherited ACEs are included, so a deny arriving from a parent also shows up here.
        var rules = security.GetAccessRules(
            includeExplicit: true,
            includeInherited: true,
            typeof(SecurityIdentifier));
        // If the token has no user SID this is null, and only Everyone entries are collected.
        var currentUser = WindowsIdentity.GetCurrent().User;
        var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

        foreach (FileSystemAccessRule rule in rules)
        {
            if (rule.AccessControlType != AccessControlType.Deny)
            {
                continue;
            }
            if (rule.IdentityReference is not SecurityIdentifier sid)
            {
                continue;
            }
            var isEveryone = sid.Equals(everyone);
            // Everyone is tested first, so an entry is labelled Everyone whenever its SID is the
            // world SID.
            var isCurrentUser = currentUser is not null && sid.Equals(currentUser);
            if (!isEveryone && !isCurrentUser)
            {
                continue;
            }

            denyList.Add(new DenyAce(
                isEveryone ? DenyAudience.Everyone : DenyAudience.CurrentUser,
                rule.FileSystemRights));
        }
        return denyList;
    }

    /// <summary>
    /// Scans a folder's subtree for entries that are read-only, system, carry a
    /// relevant deny ACE or cannot be read, stopping after the given number of
    /// results or scanned entries.
    /// </summary>
    public static IReadOnlyList<AccessCulprit> FindAccessCulpritsInSubtree(
        string rootPath, int maxResults = 5, int maxEntriesScanned = 1000)
    {
        var culprits = new List<AccessCulprit>();

        if (!Directory.Exists(rootPath))
        {
            return culprits;
        }

        // AttributesToSkip None makes hidden and system entries visible, which the default options
        // would skip. IgnoreInaccessible skips unreadable folders instead of throwing.
        var enumeration = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.None,
        };

        var scanned = 0;
        try
        {
            foreach (var entry in Directory.EnumerateFileSystemEntries(
                         rootPath, "*", enumeration))
            {
                // The limits are checked before counting, so at most maxResults culprits and
                // maxEntriesScanned entries are produced. With maxResults 5, the loop stops on the
                // entry after the fifth culprit.
                if (culprits.Count >= maxResults || scanned >= maxEntriesScanned)
                {
                    break;
                }
                scanned++;

                var diagnostics = ReadAccessDiagnostics(entry);
                if (diagnostics is null)
                {
                    // A null diagnostics result still records the entry, so entries whose access
                    // can't be read are reported with no details.
                    culprits.Add(new AccessCulprit(entry, null));
                }
                else if (diagnostics.IsReadOnly ||
                         diagnostics.IsSystem ||
                         diagnostics.DenyAces.Count > 0)
                {
                    culprits.Add(new AccessCulprit(entry, diagnostics));
                }
            }
        }
        catch
        {
        }

        // An exception during enumeration ends the scan, and the culprits gathered so far are
        // still returned.
        return culprits;
    }

    /// <summary>
    /// Whether the path is denied deletion.
    /// </summary>
    public static bool IsDeleteDenied(string path) => IsDeleteDenied(LocalPath.Parse(path));

    /// <summary>
    /// Whether a deny ACE for the world principal, explicit or inherited (as the migration rule is
    /// on descendants), withholds Delete on the path.
    /// </summary>
    public static bool IsDeleteDenied(LocalPath path)
    {
        // Any existing directory is read as a directory; all other paths are read as a file.
        var win32Path = path.ForWin32();
        FileSystemSecurity security = Directory.Exists(win32Path)
            ? new DirectoryInfo(win32Path).GetAccessControl(AccessControlSections.Access)
            : new FileInfo(win32Path).GetAccessControl(AccessControlSections.Access);
        var world = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        // Inherited ACEs are included, and the first world deny carrying Delete ends the search.
        foreach (FileSystemAccessRule rule in security.GetAccessRules(true, true, typeof(SecurityIdentifier)))
        {
            if (rule.AccessControlType == AccessControlType.Deny && world.Equals(rule.IdentityReference) &&
                (rule.FileSystemRights & FileSystemRights.Delete) != 0)
            {
                return true;
            }
        }
        return false;
    }
}
