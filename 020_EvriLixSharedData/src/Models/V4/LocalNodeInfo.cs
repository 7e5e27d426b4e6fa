using System.Runtime.InteropServices;
using EvriLix.Shared.Data.Models.FileSystem;

namespace EvriLix.Shared.Data.Models.V4;

/*
 * Used to serialize local node information for storage in cache.
 * Changing it will require migrating the cache or making sure
 * the new version is backwards compatible. */
[StructLayout(LayoutKind.Explicit, Size = 16)]
public record struct LocalNodeInfo
{
    /// <summary>
    /// Only this field is declared, at offset 0 of a fixed 16-byte layout; any new field must keep
    /// the total within that size.
    /// </summary>
    [FieldOffset(0)] public required FileId FileId;

    public static LocalNodeInfo? FromBuffer(byte[] buffer)
    {
        int structSize = Marshal.SizeOf<LocalNodeInfo>();

        // A buffer of any other length, including the empty array from ToBuffer, yields null
        // instead of a misread value.
        if (buffer.Length != structSize)
        {
            return null;
        }

        return MemoryMarshal.Read<LocalNodeInfo>(buffer);
    }

    public static byte[] ToBuffer(LocalNodeInfo? localNodeInfo)
    {
        if (localNodeInfo is null)
        {
            // Null is stored as an empty array, so FromBuffer turns it back into null.
            return [];
        }

        LocalNodeInfo value = localNodeInfo.Value;

        return MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(
            ref value,
            1
        )).ToArray();
    }

    public override string ToString()
    {
        return $"FileId: {FileId}";
    }
}
