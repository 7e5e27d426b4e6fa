/*
 * Adds and removes block padding in which every pad byte holds the pad length, bringing the data
 * to a multiple of 16 bytes. Pad16 always adds from 1 to 16 bytes, so UnPad16 can read the count
 * from the last byte. Both refuse input that would leave no data, and UnPad16 throws
 * ArgumentException whenever its length or padding checks fail.
 */
using System;
using EvriLix.Core.Extensions;

namespace EvriLix.FileSystem.Mounter.Helpers.Crypto
{
    public static class Padding
    {
        public const int BLOCK_SIZE = 16;

        public static byte[] Pad16(byte[] orig)
        {
            var origLength = orig.Length;

            if (origLength == 0)
            {
                throw new ArgumentException("Source array contains no data.");
            }

            // Example: 5 bytes get 11 pad bytes of value 11, making 16; 16 bytes get a whole extra
            // block of 16 bytes of value 16, making 32.
            var padLength = BLOCK_SIZE - origLength % BLOCK_SIZE;

            if (padLength == 0)
            {
                padLength = BLOCK_SIZE;
            }

            var paddedLength = origLength + padLength;

            var padded = new byte[paddedLength];

            Array.Copy(orig, padded, origLength);

            var padByte = (byte)padLength;

            for (var i = origLength; i < paddedLength; ++i)
            {
                padded[i] = padByte;
            }

            return padded;
        }

        public static byte[] UnPad16(byte[] padded)
        {
            var paddedLength = padded.Length;

            if (paddedLength % BLOCK_SIZE != 0)
            {
                throw new ArgumentException($"Source array length is not divisible by {BLOCK_SIZE}.");
            }

            // The last byte gives the pad length, which must be from 1 to 16.
            var paddingByte = padded[paddedLength - 1];
            var padLength = paddingByte;

            if (padLength <= 0)
            {
                throw new ArgumentException($"Padding must be at least 1 byte.");
            }

            if (padLength > BLOCK_SIZE)
            {
                throw new ArgumentException($"Padding cannot be larger than the block size.");
            }

            // Every byte of the tail must equal the pad length; for example, a block ending 03 03
            // 03 removes three bytes.
            for (var i = paddedLength - padLength; i < paddedLength; ++i)
            {
                if (padded[i] != paddingByte)
                {
                    throw new ArgumentException("All padding bytes must be identical.");
                }
            }

            // A buffer made only of padding is rejected, in line with Pad16 refusing empty input.
            var unpadLength = paddedLength - padLength;

            if (unpadLength == 0)
            {
                throw new ArgumentException("Source array contains no data.");
            }

            return padded.Copy(0, unpadLength);
        }
    }
}
