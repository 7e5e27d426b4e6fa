using System;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data.Models.FileSystem;

namespace EvriLix.Shared.Data.Models.CloudFilter;

/// <summary>
/// Contains data specific to the <see cref="CallbackInfo"/> of the callback.
/// </summary>
/// <remarks>
/// All "Flags" and "Reasons" are removed, as they're conveyed by <see cref="CallbackType"/>.
///
/// <see cref="CallbackCommand"/> is removed because it's the same as <see cref="CallbackType"/>.
///
/// Parameters added, as they're optional for most <see cref="CallbackType"/>s.
///
/// Window handles removed, because the user data isn't safe - it is up to the caller to extract their own data.
/// </remarks>
public record CallbackData
{
    /// <summary>
    /// Gets or sets the type of the callback that triggered the original action.
    /// </summary>
    public required CallbackType CallbackType { get; init; }

    /// <summary>
    /// Gets or sets the file ID of the file or directory in the sync root. 
    /// </summary>
    public required FileId FileId { get; init; }

    /// <summary>
    /// Gets or sets the platform-independent file identity information.
    /// </summary>
    public required FileIdentityV4 Identity { get; init; }

    /// <summary>
    /// Gets or sets the path of the file or directory in the sync root.
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// Gets or sets the file size.
    /// </summary>
    public long FileSize { get; init; }

    /// <summary>
    /// Gets or sets information about the process that triggered the original action.
    /// </summary>
    public required ProcessInfo ProcessInfo { get; init; }

    /// <summary>
    /// Identifies the connection to the kernel-mode file system
    /// for the provider that must be used for performing transfers.
    /// </summary>
    public required long ConnectionKey { get; init; }

    /// <summary>
    /// An opaque value created by the sync provider
    /// to track and identify a unique transfer or tracking-event operation.
    /// </summary>
    public required long TransferKey { get; init; }

    /// <summary>
    /// An opaque value created by the kernel-mode file system to track and identify a unique I/O request operation.
    /// </summary>
    public required long RequestKey { get; init; }

    /// <summary>
    /// The format version of the correlation vector.
    /// </summary>
    public required sbyte CorrelationVectorVersion { get; init; }

    /// <summary>
    /// A Microsoft Correlation Vector that is emitted in ETW events to track the flow of the operation.
    /// </summary>
    public required byte[] CorrelationVector { get; init; }

    /// <summary>
    /// The normal/background/foreground scheduling hint for the callback from the file system.
    /// </summary>
    public byte PriorityHint { get; init; }
}

/// <summary>
/// A variant of <see cref="CallbackData"/> which contains callback-specific parameters.
/// </summary>
public sealed record CallbackData<TParameters> : CallbackData
{
    /// <summary>
    /// The parameters passed to the callback by the engine.
    /// </summary>
    public required TParameters Parameters { get; init; }
}
