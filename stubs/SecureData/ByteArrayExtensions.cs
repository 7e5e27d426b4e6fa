// Stand-in for the maker's secure-data library (Melranex.SecureData): copies of byte arrays, plain or into a SecureByteArray.
using System;

namespace Melranex.SecureData
{
    public static class ByteArrayExtensions
    {
        public static byte[] Copy(this byte[] source)
        {
            var copy = new byte[source.Length];
            Array.Copy(source, copy, source.Length);
            return copy;
        }

        public static SecureByteArray SecureCopy(this byte[] source)
        {
            var copy = new SecureByteArray(source.Length);
            Array.Copy(source, copy.Buffer, source.Length);
            return copy;
        }
    }
}
