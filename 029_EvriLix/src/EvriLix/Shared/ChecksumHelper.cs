/*
 * Upper-cases a checksum invariantly and prefixes it with "SHA1:".
 */
namespace EvriLix.Shared;

public static class ChecksumHelper
{
    public static string ToFileTreeChecksum(this string checksum) => "SHA1:" + checksum.ToUpperInvariant();
}
