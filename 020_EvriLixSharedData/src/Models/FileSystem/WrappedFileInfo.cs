using System.IO;

namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// Contains basic information about a file system entry that can be wrapped to be used interchangeably in the network.
/// </summary>
public abstract record WrappedFileInfo
{
    /// <summary>
    /// Protected so only derived records can be created, letting local and network-side
    /// implementations be used interchangeably.
    /// </summary>
    protected WrappedFileInfo()
    {}

    /// <summary>
    /// Checks whether the file or directory exists.
    /// </summary>
    public abstract bool Exists { get; }

    /// <summary>
    /// Gets the attributes.
    /// </summary>
    public abstract FileAttributes Attributes { get; }

    /// <summary>
    /// Gets the link target if this file system entry is a symbolic link.
    /// It will be have no value, if it's not a symbolic link or if it's a broken one.
    /// </summary>
    public abstract string? LinkTarget { get; }
}
