/*
 * Adds and removes Windows deny entries for the Everyone group on directories and files, and reads
 * back attributes and deny entries to explain why an item cannot be changed. Each lock, unlock or
 * deny method follows the same path: check that the path exists, read its security descriptor, add
 * or remove one or two of the shared static rules in memory, then write the descriptor back. A
 * missing path is skipped without error. Removal uses the same static rule objects that adding
 * used, so each unlock undoes its matching lock. On the diagnostics side, per-item attributes and
 * deny rules are filtered to Everyone or the current user, and a bounded subtree scan applies that
 * check to each entry.
 */
using EvriLix.Shared.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EvriLix.Shared.Services.IO;

public static class AclHelper
{
    /// <summary>
    /// Denies Everyone deleting the item and creating files or subfolders inside it (AppendData is
    /// the same bit as CreateDirectories); ContainerInherit and ObjectInherit carry the rule down
    /// to every child folder and file.
    /// </summary>
    private static readonly FileSystemAccessRule _rule = new(
        new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Delete
            | FileSystemRights.CreateFiles
            | FileSystemRights.AppendData,
        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
        PropagationFlags.None,
        AccessControlType.Deny
    );
    /// <summary>
    /// Same rights as _rule but with no inheritance flags, because it is applied to a single file
    /// rather than a folder tree.
    /// </summary>
    private static readonly FileSystemAccessRule _ruleFile = new(
        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
        FileSystemRights.Delete | FileSystemRights.CreateFiles |
        FileSystemRights.AppendData,
        InheritanceFlags.None,
        PropagationFlags.None,
        AccessControlType.Deny
    );
    /// <summary>
    /// Denies Everyone deleting the directory and deleting its children, and is inherited by every
    /// subfolder and file below it.
    /// </summary>
    private static readonly FileSystemAccessRule _migrationRule = new(
        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
        FileSystemRights.Delete | FileSystemRights.DeleteSubdirectoriesAndFiles,
        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
        PropagationFlags.None,
        AccessControlType.Deny
    );
    /// <summary>
    /// Denies creating files or subfolders; ContainerInherit alone passes it to subdirectories but
    /// not to files.
    /// </summary>
    private static readonly FileSystemAccessRule _migrationRuleForFiles = new(
        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
        FileSystemRights.AppendData | FileSystemRights.CreateFiles,
        InheritanceFlags.ContainerInherit,
        PropagationFlags.None,
        AccessControlType.Deny
    );
    /// <summary>
    /// Same create rights as _migrationRuleForFiles but with no inheritance, so it blocks new items
    /// directly inside the named directory only.
    /// </summary>
    private static readonly FileSystemAccessRule _childItemCreationRule = new(
        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
        FileSystemRights.AppendData | FileSystemRights.CreateFiles,
        InheritanceFlags.None,
        PropagationFlags.None,
        AccessControlType.Deny
    );
    /// <summary>
    /// Broadest deny: listing, creating, traversing (ExecuteFile), writing attributes and deleting,
    /// inherited across the whole subtree. No method here removes this rule once it has been added.
    /// </summary>
    private static readonly FileSystemAccessRule _denyAllRule = new(
        new SecurityIdentifier(WellKnownSidType.WorldSid, null),
        FileSystemRights.ListDirectory
            | FileSystemRights.CreateFiles
            | FileSystemRights.AppendData
            | FileSystemRights.WriteExtendedAttributes
            | FileSystemRights.ExecuteFile
            | FileSystemRights.DeleteSubdirectoriesAndFiles
            | FileSystemRights.WriteAttributes
            | FileSystemRights.Delete,
        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
        PropagationFlags.None,
        AccessControlType.Deny
    );

    /// <summary>
    /// Applies _rule when the path is a directory or _ruleFile when it is a file;
    /// UnlockReadOnlyItem removes the same rule.
    /// </summary>
    public static void LockReadOnlyItem(string path) => ModifySecurity(path, true);

    public static void UnlockReadOnlyItem(string path) => ModifySecurity(path, false);

    /// <summary>
    /// Affects only the named directory, not its subfolders, because _childItemCreationRule has no
    /// inheritance flags.
    /// </summary>
    public static void DenyChildItemCreation(string path) => ModifyChildItemCreation(path, true);

    public static void AllowChildItemCreation(string path) => ModifyChildItemCreation(path, false);

    /// <summary>
    /// Does nothing when the path is not an existing directory, including when it names a file.
    /// </summary>
    private static void ModifyChildItemCreation(string path, bool addRule)
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        var dirInfo = new DirectoryInfo(path);
        var dirSecurity = dirInfo.GetAccessControl();

        if (addRule)
        {
            dirSecurity.AddAccessRule(_childItemCreationRule);
        }
        else
        {
            dirSecurity.RemoveAccessRule(_childItemCreationRule);
        }

        // The change takes effect only when the modified descriptor is written back; editing
        // dirSecurity alone changes nothing on disk.
        dirInfo.SetAccessControl(dirSecurity);
    }

    /// <summary>
    /// One-way: adds _denyAllRule to an existing directory, and ignores files and missing paths.
    /// </summary>
    public static void DenyAllAccess(string path)
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        var dirInfo = new DirectoryInfo(path);
        var dirSecurity = dirInfo.GetAccessControl();
        dirSecurity.AddAccessRule(_denyAllRule);

        dirInfo.SetAccessControl(dirSecurity);
    }

    /// <summary>
    /// addRule true adds both migration rules and false removes both; they are changed in memory
    /// and saved in one SetAccessControl call.
    /// </summary>
    public static void ModifySecurityForMigration(string path, bool addRule)
    {
        if (!Directory.Exists(path))
        {
            return;
        }

        var dirInfo = new DirectoryInfo(path);
        var dirSecurity = dirInfo.GetAccessControl();

        if (addRule)
        {
            dirSecurity.AddAccessRule(_migrationRule);
            dirSecurity.AddAccessRule(_migrationRuleForFiles);
        }
        else
        {
            dirSecurity.RemoveAccessRule(_migrationRule);
            dirSecurity.RemoveAccessRule(_migrationRuleForFiles);
        }

        dirInfo.SetAccessControl(dirSecurity);
    }

    /// <summary>
    /// The directory check runs first, so a directory gets the inheritable _rule, a file gets
    /// _ruleFile, and a path that is neither is left alone.
    /// </summary>
    private static void ModifySecurity(string path, bool addRule)
    {
        if (Directory.Exists(path))
        {
            var dirInfo = new DirectoryInfo(path);
            var dirSecurity = dirInfo.GetAccessControl();

            if (addRule)
            {
                dirSecurity.AddAccessRule(_rule);
            }
            else
            {
                dirSecurity.RemoveAccessRule(_rule);
            }

            dirInfo.SetAccessControl(dirSecurity);
        }
        else if (File.Exists(path))
        {
            var fileInfo = new FileInfo(path);
            var fileSecurity = fileInfo.GetAccessControl();
            if (addRule)
            {
                fileSecurity.AddAccessRule(_ruleFile);
            }
            else
            {
                fileSecurity.RemoveAccessRule(_ruleFile);
            }

            fileInfo.SetAccessControl(fileSecurity);
        }
    }

    /// <summary>
    /// Returns null when any step throws, such as reading the ACL without permission. A path that
    /// is neither a directory nor a file gives Exists false with no deny entries, so callers can
    /// tell the two cases apart.
    /// </summary>
    public static AccessDiagnostics? ReadAccessDiagnostics(string path)
    {
        try
        {
            FileAttributes attributes;
            FileSystemSecurity security;

            if (Directory.Exists(path))
            {
                var di = new DirectoryInfo(path);
                attributes = di.Attributes;
                security = di.GetAccessControl();
            }
            else if (File.Exists(path))
            {
                var fi = new FileInfo(path);
                attributes = fi.Attributes;
                security = fi.GetAccessControl();
            }
            else
            {
                return new AccessDiagnostics(
                    Exists: false, IsReadOnly: false, IsSystem: false, Array.Empty<DenyAce>()
                );
            }

            var denyAces = CollectRelevantDenyAces(security);
            return new AccessDiagnostics(
                Exists: true,
                IsReadOnly: attributes.HasFlag(FileAttributes.ReadOnly),
                IsSystem: attributes.HasFlag(FileAttributes.System),
                denyAces
            );
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Reads explicit and inherited rules with identities as SIDs, so accounts are compared by SID
    /// rather than by name.
    /// </summary>
    private static IReadOnlyList<DenyAce> CollectRelevantDenyAces(FileSystemSecurity security)
    {
        var result = new List<DenyAce>();

        var rules = security.GetAccessRules(
            includeExplicit: true,
            includeInherited: true,
            targetType: typeof(SecurityIdentifier)
        );

        // Only deny rules aimed at the current user or at Everyone are relevant.
        var currentUserSid = WindowsIdentity.GetCurrent().User;
        // Built on each call; SecurityIdentifier equality compares the SID value, not the object
        // instance.
        var everyoneSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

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

            bool isEveryone = sid.Equals(everyoneSid);
            // User may be null; in that case only Everyone rules are kept.
            bool isCurrentUser = currentUserSid is not null && sid.Equals(currentUserSid);
            if (!isEveryone && !isCurrentUser)
            {
                continue;
            }

            // A rule for Everyone is labelled Everyone even if the current user also matches. One
            // DenyAce is added per matching rule, so duplicate rules give duplicate entries.
            result.Add(new DenyAce(
                Audience: isEveryone ? DenyAudience.Everyone : DenyAudience.CurrentUser,
                Rights: rule.FileSystemRights
            ));
        }

        return result;
    }

    /// <summary>
    /// Walks a directory subtree and returns up to <paramref name="maxResults"/> paths that are
    /// likely to cause a ReadOnly-rename failure in Windows — either because the item itself has
    /// ReadOnly/System attributes, or because its DACL denies access to the current user or to
    /// Everyone. Bounded by <paramref name="maxEntriesScanned"/> so pathological trees don't stall
    /// the caller.
    /// </summary>
    public static IReadOnlyList<AccessCulprit> FindAccessCulpritsInSubtree(
        string rootPath,
        int maxResults = 5,
        int maxEntriesScanned = 1000
    )
    {
        var result = new List<AccessCulprit>();
        if (!Directory.Exists(rootPath))
        {
            return result;
        }

        // AttributesToSkip None overrides the default of skipping Hidden and System entries, so
        // System items, which count as culprits, are visited. IgnoreInaccessible skips folders
        // that cannot be opened instead of throwing.
        var enumOptions = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = FileAttributes.None,
        };

        int scanned = 0;
        try
        {
            foreach (var path in Directory.EnumerateFileSystemEntries(rootPath, "*", enumOptions))
            {
                // Checked before each entry is read. With maxResults 5, the loop stops on the
                // entry after the fifth culprit, and no more than maxEntriesScanned entries are
                // diagnosed. With maxResults 0, it stops at the first entry.
                if (result.Count >= maxResults || scanned >= maxEntriesScanned)
                {
                    break;
                }

                scanned++;
                var diag = ReadAccessDiagnostics(path);
                // An entry whose diagnostics could not be read is reported with null diagnostics
                // rather than skipped.
                if (diag is null)
                {
                    result.Add(new AccessCulprit(path, null));
                    continue;
                }

                // Exists is not checked here; an entry that disappeared after enumeration has all
                // flags false and no deny entries, so it is not reported.
                if (diag.IsReadOnly || diag.IsSystem || diag.DenyAces.Count > 0)
                {
                    result.Add(new AccessCulprit(path, diag));
                }
            }
        }
        catch
        {
            // Enumeration failures are ignored; whatever was collected so far is returned.
        }

        return result;
    }
}

/// <summary>
/// Rights holds the rule's full access mask, not just the bits involved in renaming.
/// </summary>
public sealed record DenyAce(DenyAudience Audience, FileSystemRights Rights);

public sealed record AccessDiagnostics(
    bool Exists,
    bool IsReadOnly,
    bool IsSystem,
    IReadOnlyList<DenyAce> DenyAces
);

/// <summary>
/// Diagnostics is null when reading the entry's attributes or ACL threw.
/// </summary>
public sealed record AccessCulprit(string Path, AccessDiagnostics? Diagnostics);
