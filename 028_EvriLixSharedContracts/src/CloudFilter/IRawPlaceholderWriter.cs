using System.Runtime.InteropServices;

namespace EvriLix.Shared.Contracts.CloudFilter;

/// <summary>
/// Operate placeholders per external raw FileIdentity bytes.
/// </summary>
public interface IRawPlaceholderWriter
{
    /// <summary>
    /// Write pre-serialized FileIdentity bytes onto an existing placeholder.
    /// </summary>
    public void WriteRawIdentity(SafeHandle fileHandle, byte[] identityBytes);

    /// <summary>
    /// Create a placeholder with pre-serialized FileIdentity bytes.
    /// </summary>
    public void CreatePlaceholderWithRawIdentity(string parentDir, string fileName, byte[] identityBytes);

    /// <summary>
    /// Convert an existing regular file into a placeholder with pre-serialized FileIdentity bytes.
    /// </summary>
    public void ConvertToPlaceholderWithRawIdentity(SafeHandle fileHandle, byte[] identityBytes);
}
