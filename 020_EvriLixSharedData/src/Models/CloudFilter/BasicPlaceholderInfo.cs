using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data.Models.FileSystem;

namespace EvriLix.Shared.Data.Models.CloudFilter;

/// <summary>
/// <para>
/// Class that holds the most basic information about a file or directory placeholder.
/// </para>
/// </summary>
/// <typeparam name="T">
/// This is meant to be any data type for the custom identity that will be attached to the file or directory placeholder.
/// </typeparam>
public class BasicPlaceholderInfo<T>
{
    /// <summary>
    /// Gets or sets the pin state of the file or directory placeholder.
    /// </summary>
    public required FilePinState PinState { get; init; }

    /// <summary>
    /// <para>
    /// Gets or sets the synchronization condition status of the file or directory.
    /// </para>
    /// </summary>
    /// <remarks>
    /// Will only apply if the associated metadata is a file or directory <strong> placeholder </strong>
    /// and the file or directory are in a <see cref="PopulationType.Partial"/> <see cref="SyncRoot"/>.
    /// </remarks>
    public required FileInSyncState InSyncState { get; init; }

    /// <summary>
    /// Gets or sets the file ID of the file or directory.
    /// </summary>
    public required FileId FileId { get; init; }

    /// <summary>
    /// Gets or sets the file ID of the sync root of the file or directory.
    /// </summary>
    public required FileId SyncRootFileId { get; init; }

    /// <summary>
    /// Gets or sets the file identity, which is custom data attached to the placeholder.
    /// </summary>
    public required T FileIdentity { get; init; }
}

/// <summary>
/// A placeholder information class where the identity property uses the <see cref="FileIdentity"/> data type.
/// </summary>
public class BasicPlaceholderInfo : BasicPlaceholderInfo<FileIdentity>
{}
