/*
 * Wraps a signed 64-bit file identifier in a value type with equality, hashing and hexadecimal
 * text. It converts to and from long, ulong, int, 8-byte arrays and raw byte spans, so callers can
 * pass ids between native buffers and managed code.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace EvriLix.Shared.Data;

/// <summary>
/// Wraps simple FileId type over Filesystem's OpenNT FileId or "Filename" in LOCKER terms
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public readonly struct FileId : IEquatable<FileId>
{
    private readonly long _id;

    public FileId(long id) => _id = id;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator long(FileId fileId) => fileId._id;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static implicit operator byte[](FileId fileId)
    {
        // MemoryMarshal.Write uses the machine's byte order, so on little-endian hardware id
        // 0x0102 becomes bytes 02 01 00 00 00 00 00 00.
        var result = new byte[8];
        MemoryMarshal.Write(result.AsSpan(), in fileId._id);

        return result;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator FileId(long fileId) => new FileId(fileId);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator FileId(ulong fileId) => new FileId((long)fileId);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator FileId(int fileId) => new FileId(fileId);

    // when reading stream get the 128-bit fileId and narrow it to a 64-bit id
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static explicit operator FileId(ReadOnlySpan<byte> span)
    {
        // A 16-byte span is read as a 128-bit id. Any other length is read as a long from its
        // first 8 bytes, and MemoryMarshal.Read throws if fewer than 8 are present.
        if (span.Length == 16)
        {
            var systemInodeId = MemoryMarshal.Read<UInt128>(span);

            // fileId is actually supposed to be a signed 64-bit integer in OpenNT
            // see filter.h and FILE_ID_128
            // https://learn.microsoft.com/en-us/windows-hardware/drivers/ddi/ntifs/ns-ntifs-_file_id_128

            if (systemInodeId > ulong.MaxValue) //turned out, NTFS supports 128-bits only "virtually"
            {
                throw new InvalidOperationException($"Received true 128-bit file id (not NTFS): 0x{systemInodeId:X32}");
            }

            // Keeps the low 64 bits unchanged, so a value above long.MaxValue comes out negative.
            return new FileId((long)(ulong)systemInodeId);            
        }

        return new FileId(MemoryMarshal.Read<long>(span));
    }

    /// <summary>
    /// The high word fills bits 32 to 63. For example, high 1 and low 2 give 0x0000000100000002. A
    /// high word of 0x80000000 or more yields a negative id.
    /// </summary>
    public static FileId From(uint low, uint high) =>
        new ((((long)high) << 32) | low);


    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(FileId other) => _id == other._id;

    public override bool Equals(object? obj)
    {
        return obj is FileId fileId && Equals(fileId);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() => _id.GetHashCode();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator ==(FileId left, FileId right) => left._id == right._id;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool operator !=(FileId left, FileId right) => left._id != right._id;

    /// <summary>
    /// Always 16 hex digits in two's complement, so -1 prints as 0xFFFFFFFFFFFFFFFF.
    /// </summary>
    public override string ToString() => $"0x{_id:X16}";

    /// <summary>
    /// Has value 1, which differs from default(FileId), whose value is 0.
    /// </summary>
    public static readonly FileId Default = new (1);
}
