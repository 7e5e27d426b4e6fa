/*
 * Round-trips a FileId through a raw byte buffer by reinterpreting the struct's memory in both
 * directions.
 */
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Data;

public record struct LocalNodeInfo
{
    public required FileId FileId;

    public static LocalNodeInfo? FromBuffer(byte[] buffer)
    {
        var localNodeInfoSize = Marshal.SizeOf<LocalNodeInfo>();
        // Any other length, including an empty buffer, gives null. The empty array that ToBuffer
        // returns for null therefore reads back as null.
        if (buffer.Length != localNodeInfoSize)
        {
            return null;
        }

        return MemoryMarshal.Read<LocalNodeInfo>(buffer);
    }

    public static byte[] ToBuffer(LocalNodeInfo? localNodeInfo)
    {
        if (!localNodeInfo.HasValue)
        {
            return [];
        }

        var localNodeInfoValue = localNodeInfo.Value;
        // Copies the struct's bytes as they are laid out in memory.
        return MemoryMarshal.AsBytes(MemoryMarshal.CreateReadOnlySpan(ref localNodeInfoValue, 1)).ToArray();
    }

    public override string ToString() =>  $"FileId: {FileId}";
}
