using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Per-path action executed by <see cref="InlineActionExecutor"/>.
/// </summary>
internal abstract record InlineAction;

/// <summary>
/// Strips the placeholder identity off a local item while keeping the file.
/// </summary>
internal sealed record StripIdentityAction(FileId FileId) : InlineAction;
