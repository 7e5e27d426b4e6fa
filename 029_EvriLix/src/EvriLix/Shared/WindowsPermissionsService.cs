using System.Security.AccessControl;
using DenyAudience = EvriLix.Shared.Services.IO.DenyAudience;

namespace EvriLix.Shared;

/// <summary>
/// A deny entry found on a path.
/// </summary>
/// <param name="Audience">Audience the deny entry applies to</param>
/// <param name="Rights">Rights denied by the entry</param>
public sealed record DenyAce(DenyAudience Audience, FileSystemRights Rights);

/// <summary>
/// Describes how a single path is accessible.
/// </summary>
/// <param name="Exists">Whether the path exists on the filesystem</param>
/// <param name="IsReadOnly">Checks whether the path is marked as read-only</param>
/// <param name="IsSystem">Checks whether the path is marked as a system path</param>
/// <param name="DenyAces">List of the specific DenyAce, used to clarify the source of the issue</param>
public sealed record AccessDiagnostics(
    bool Exists,
    bool IsReadOnly,
    bool IsSystem,
    IReadOnlyList<DenyAce> DenyAces
);

/// <summary>
/// Points to the specific path that's causing the issue along with the supported diagnostic for it.
/// </summary>
/// <param name="Path">Path that's causing the issue</param>
/// <param name="Diagnostics">Supported diagnostics of the path</param>
public sealed record AccessCulprit(string Path, AccessDiagnostics Diagnostics);
