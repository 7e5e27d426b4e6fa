/*
 * Attaches raw identity bytes to placeholders, via an open handle, a new file in a directory, or
 * conversion.
 */
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Contracts;

public interface IRawPlaceholderWriter
{
    void WriteRawIdentity(SafeHandle fileHandle, byte[] identityBytes);

    void CreatePlaceholderWithRawIdentity(string parentDir, string fileName, byte[] identityBytes);

    void ConvertToPlaceholderWithRawIdentity(SafeHandle fileHandle, byte[] identityBytes);
}
