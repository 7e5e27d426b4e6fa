using System;

namespace EvriLix.Shared.Helpers;

public static class ChecksumHelper
{
    public static string ToFileTreeChecksum(string checksum)
    {
        // Example: "ab12" gives "SHA1:AB12".
        return "SHA1:" + checksum.ToUpperInvariant();
    }
}
