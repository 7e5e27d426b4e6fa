/*
 * Pairs a file name with its block-padded UTF-8 bytes and can be built from either side. From
 * bytes, it requires a multiple of 16 and unpads them to get the name; from a string, it encodes
 * and pads it. Any padding errors surface as ArgumentException.
 */
using System;
using System.Text;

namespace EvriLix.FileSystem.Mounter.Helpers.Crypto
{
    public sealed class PaddedString
    {
        public string Name { get; }

        public byte[] Bytes { get; }

        public PaddedString(byte[] paddedBytes)
        {
            if (paddedBytes.Length % Padding.BLOCK_SIZE != 0)
            {
                throw new ArgumentException($"Padded bytes length must be divisible by {Padding.BLOCK_SIZE}", nameof(paddedBytes));
            }

            Bytes = paddedBytes;
            Name = Encoding.UTF8.GetString(Padding.UnPad16(Bytes));
        }

        public PaddedString(string str)
        {
            Bytes = Padding.Pad16(Encoding.UTF8.GetBytes(str));
            Name = str;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
