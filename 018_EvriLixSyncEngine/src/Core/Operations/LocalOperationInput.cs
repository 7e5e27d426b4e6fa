using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Operations;

/// <summary>
/// Marker for Local Operations. Adds no fields over OperationInput but supports exhaustive switching on type.
/// </summary>
internal abstract record LocalOperationInput : OperationInput
{
    /// <summary>
    /// Overrides the base property only to make it required and non-null for local inputs.
    /// </summary>
    public override required FileId? FileId
    {
        [return: NotNull]
        get => base.FileId;
        [param: DisallowNull]
        init => base.FileId = value;
    }
}
