/*
 * Immutable records describing one sync-engine callback: the base holds the callback kind, file,
 * identity, path, requesting process, keys and correlation vector, and the sealed generic subclass
 * adds per-callback parameters such as the rename and delete records below. FileSize and
 * PriorityHint default to zero, and every other base member is required.
 */
using System;

namespace EvriLix.Shared.Data;

public record CallbackData
{
    public required CallbackType CallbackType { get; init; }
    public required FileId FileId { get; init; }
    public required FileIdentityV4 Identity { get; init; }
    public required LocalPath Path { get; init; }
    public long FileSize { get; init; }
    public required ProcessInfo ProcessInfo { get; init; }
    public required long ConnectionKey { get; init; }
    public required long TransferKey { get; init; }
    public required long RequestKey { get; init; }
    public required sbyte CorrelationVectorVersion { get; init; }
    /// <summary>
    /// Record equality compares this array by reference, so two instances whose bytes match but sit
    /// in different arrays are unequal.
    /// </summary>
    public required byte[] CorrelationVector { get; init; }
    public byte PriorityHint { get; init; }
}

public sealed record CallbackData<TParameters> : CallbackData
{
    public required TParameters Parameters { get; init; }
}

public sealed record RenameCallbackParameters
{
    public required LocalPath TargetPath;

    public RenameFlags Flags;

    [Flags]
    public enum RenameFlags
    {
        /// <summary>
        /// Implicit values make None 0, IsDir 1 and SourceUnderRoot 2, so each flag is its own bit,
        /// and the aliases below reuse bits 2 and 4.
        /// </summary>
        None,
        IsDir,
        SourceUnderRoot,
        TargetUnderRoot = 4,

        // The names that the sync engine's rename callback reads: delete without rename semantics is a move out of the root.
        PosixDeleteSemantics = SourceUnderRoot,
        PosixRenameSemantics = TargetUnderRoot,
    }
}

public sealed record RenameCompletionCallbackParameters
{
    public required LocalPath SourcePath;
}

public sealed record DeleteCallbackParameters
{
    public DeleteFlags Flags;

    [Flags]
    public enum DeleteFlags
    {
        /// <summary>
        /// Implicit values give None 0, IsDirectory 1 and IsUndelete 2, and Undelete repeats 2.
        /// </summary>
        None,
        IsDirectory,
        IsUndelete,

        // The name that the sync engine's orchestrator reads.
        Undelete = IsUndelete,
    }
}
