namespace EvriLix.Shared.Data.Models.FileSystem;

/// <summary>
/// Noteworthy flags for Reparse Point Tags.
/// </summary>
/// <seealso href="https://msdn.microsoft.com/library/cc232006.aspx"/>
public static class ReparseTagFlags
{
    /// <summary>
    /// Indicates that this reparse point tag corresponds to a named surrogate.
    /// This is a named surrogate reparse point if and only if the <see cref="NameSurrogate"/> bit is set.
    /// </summary>
    public const uint NameSurrogate = 0x20000000;

    /// <summary>
    /// Will be set for reparse point tags owned by Microsoft.
    /// </summary>
    public const uint Microsoft = 0x80000000;

    /// <summary>
    /// Indicates that this reparse point tag corresponds to a directory.
    /// </summary>
    public const uint Directory = 0x10000000;

    /// <summary>
    /// This value will be set in any reparse point tag that represents a cloud provider.
    /// </summary>
    /// <remarks>
    /// This value does not currently have an official literal name in Windows documentation.
    /// </remarks>
    public const uint CloudBase = 0x9000_001A;

    /// <summary>
    /// This bit mask is used to clear out a computed cloud provider ID and get its constant counterpart.
    /// </summary>
    /// <remarks>
    /// This value does not currently have an official literal name in Windows documentation.
    /// </remarks>
    public const uint CloudSubProviderMask = 0x0000_F000;

    /// <summary>
    /// Checks if it's a name surrogate - a reparse point of a symbolic link or a mounted folder.
    /// </summary>
    /// <param name="reparseTag">The reparse tag of a file.</param>
    /// <returns>True if it's a name surrogate, false otherwise.</returns>
    public static bool IsNameSurrogate(uint reparseTag) => (reparseTag & NameSurrogate) != 0;

    /// <summary>
    /// Checks if it's reparse point of a cloud provider, for example, OneDrive.
    /// </summary>
    /// <param name="reparseTag">The reparse tag of a file.</param>
    /// <returns>True if it's a cloud reparse point, false otherwise.</returns>
    public static bool IsCloud(uint reparseTag) => (reparseTag & ~CloudSubProviderMask) == CloudBase;
}
