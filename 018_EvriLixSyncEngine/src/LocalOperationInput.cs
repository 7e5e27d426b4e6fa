using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Base type for operations dispatched from locally detected changes; a <see cref="FileId"/> is required.
/// </summary>
internal abstract record LocalOperationInput : OperationInput
{
    /// <summary>
    /// Required and non-null here, so a local input cannot be built without a file id and the
    /// getter is non-null to callers.
    /// </summary>
    public override required FileId? FileId
    {
        [return: NotNull]
        get => base.FileId;
        [param: DisallowNull]
        init => base.FileId = value;
    }
}
