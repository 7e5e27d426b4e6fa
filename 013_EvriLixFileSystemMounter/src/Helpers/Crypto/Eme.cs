/*
 * Encrypts or decrypts a buffer of 1 to 128 sixteen-byte blocks as one wide block under a 16-byte
 * tweak, so that changing any input byte changes the whole output. Every single-block step goes
 * through one AES instance in ECB mode with no padding. Transform checks the sizes, builds a table
 * of doubled masks from the encryption of a zero block, then runs a mask-and-encrypt pass, mixes
 * all blocks into one value, spreads that value back with doubling, and finishes with a second
 * encrypt-and-mask pass. The direction argument only picks AES encryption or decryption for those
 * steps. The mixing structure is the same both ways.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using EvriLix.Core.Extensions;

namespace EvriLix.FileSystem.Mounter.Helpers.Crypto
{
    // Implementation of the ECB-Mix-ECB (or “EME”) encryption mode for block ciphers.
    public class Eme : IDisposable
    {
        /// <summary>
        /// The AES block size in bytes, and also the only IV length that Transform accepts.
        /// </summary>
        public const int BLOCK_SIZE = 16;
        /// <summary>
        /// The number of bytes HkdfDerive asks for, which gives a 256-bit AES key.
        /// </summary>
        public const int MASTER_KEY_LEN = 32;

        private readonly byte[] _key;
        private readonly AesManaged _aes;

        /// <summary>
        /// The key becomes the AES key as given, so setting Key throws a CryptographicException for
        /// a length that AES does not support.
        /// </summary>
        public Eme(byte[] key)
        {
            _key = key ?? throw new ArgumentNullException("key");

            // ECB with no padding maps exactly one 16-byte block per TransformBlock call, with no
            // chaining between calls, so the EME masks are what tie each block to its position.
            _aes = new()
            {
                Mode = CipherMode.ECB,
                Key = _key,
                Padding = PaddingMode.None
            };
        }
        /// <summary>
        /// HKDF runs with an empty salt, the given key as input keying material and the ASCII bytes
        /// of hkdfInfo as the info, producing MASTER_KEY_LEN bytes for a new instance.
        /// </summary>
        public static Eme HkdfDerive(byte[] key, string hkdfInfo)
        {
            using var hkdf = new Hkdf();
            var derived = hkdf.DeriveKey(Array.Empty<byte>(), key, Encoding.ASCII.GetBytes(hkdfInfo), Eme.MASTER_KEY_LEN);
            if (derived == null)
            {
                throw new CryptographicException("EmeCryptContext init: unable to derive HKDF key");
            }

            return new Eme(derived);
        }

        public void Dispose()
        {
            _aes?.Dispose();
        }

        /// <summary>
        /// The output always has the same length as the input, because EME adds neither padding nor
        /// a tag.
        /// </summary>
        public byte[] Transform(byte[] iv, byte[] data, EmeDirection direction)
        {
            var result = new byte[data.Length];
            Transform(iv, data, direction, ref result);
            return result;
        }

        private void Transform(byte[] iv, byte[] data, EmeDirection direction, ref byte[] result)
        {
            if (iv.Length != BLOCK_SIZE)
            {
                Panic($"IV length is must be {BLOCK_SIZE} bytes.");
            }

            if (data.Length % BLOCK_SIZE != 0)
            {
                Panic($"Data length is not a multiple of {BLOCK_SIZE} bytes.");
            }

            // m is the block count: 64 bytes give m = 4, 2048 bytes give the maximum of 128, and
            // 2064 bytes are rejected.
            var m = data.Length / BLOCK_SIZE;
            if (m == 0 || m > 128)
            {
                Panic($"EME operates on 1-{128} block-cipher blocks.");
            }

            // If cloning is not used, due to the way we process blocks,
            // these two variables (IV and data) get modified in the first loop.
            var T = iv.Copy();
            var P = data.Copy();
            // CCCPPP outer loop interleaved in another loop
            var C = new byte[data.Length];
            var PPj = new byte[BLOCK_SIZE];

            // The table is built with AES encryption even when direction is Decrypt, so both
            // directions use the same masks; entry j holds 2^(j+1) times E(K, 0).
            var Ltable = TabulateL(data.Length);

            // PPP, CCC
            for (var j = 0; j < m; j++)
            {
                // PPj = 2**(j-1)*L xor Pj
                var Pj = P.Copy(j * BLOCK_SIZE, BLOCK_SIZE);
                // PPj is reused on every pass, and XorBlocks overwrites all 16 of its bytes, so
                // nothing from the previous block is carried over.
                XorBlocks(ref PPj, Pj, Ltable[j]);

                // CCj = E(K, PPj)
                AesTransform(ref C, j * BLOCK_SIZE, PPj, 0, direction);
            }

            // MP - MP = M xor PPP
            var MP = new byte[BLOCK_SIZE];
            // MP starts as the tweak xor the first masked block, and the loop below xors in the
            // remaining m-1 blocks.
            XorBlocks(ref MP, C.Copy(0, BLOCK_SIZE), T);
            for (var j = 1; j < m; j++)
            {
                XorBlocks(ref MP, MP, C.Copy(j * BLOCK_SIZE, BLOCK_SIZE));
            }

            // MC - MC = E(K, MP)
            var MC = new byte[BLOCK_SIZE];
            AesTransform(ref MC, 0, MP, 0, direction);

            // M = MP xor MC
            var M = new byte[BLOCK_SIZE];
            XorBlocks(ref M, MP, MC);

            // CCC
            var CCCj = new byte[BLOCK_SIZE];
            // M is doubled before each use, so block j gets 2^j times the original M; block 0 is
            // skipped here because it is rebuilt from MC below.
            for (var j = 1; j < m; j++)
            {
                MultByTwo(ref M, M);
                // CCCj = 2**(j-1)*M xor CCCj
                XorBlocks(ref CCCj, C.Copy(j * BLOCK_SIZE, BLOCK_SIZE), M);
                MemCpy(ref C, j * BLOCK_SIZE, CCCj, 0, BLOCK_SIZE);
            }

            // CCCC
            var CCCC = new byte[BLOCK_SIZE];
            // Block 0 becomes MC xor T xor every already-masked block from 1 to m-1, which lets
            // the inverse direction recover MP from the other blocks.
            XorBlocks(ref CCCC, MC, T);
            for (var j = 1; j < m; j++)
            {
                XorBlocks(ref CCCC, CCCC, C.Copy(j * BLOCK_SIZE, BLOCK_SIZE));
            }

            MemCpy(ref C, 0, CCCC, 0, BLOCK_SIZE);

            var Cj = new byte[BLOCK_SIZE];
            // CCCCCC
            for (var j = 0; j < m; j++)
            {
                // The second AES pass works in place: each block is read and written at the same
                // offset before the table mask is applied.
                AesTransform(ref C, j * BLOCK_SIZE, C, j * BLOCK_SIZE, direction);
                // Cj = 2**(j-1)*L xor CCj
                XorBlocks(ref Cj, C.Copy(j * BLOCK_SIZE, BLOCK_SIZE), Ltable[j]);
                MemCpy(ref C, j * BLOCK_SIZE, Cj, 0, BLOCK_SIZE);
            }

            MemCpy(ref result, 0, C, 0, C.Length);
        }

        private void AesEncrypt(ref byte[] dst, int dstOff, byte[] src, int srcOff)
        {
            _aes.CreateEncryptor().TransformBlock(src, srcOff, BLOCK_SIZE, dst, dstOff);
        }

        private void AesDecrypt(ref byte[] dst, int dstOff, byte[] src, int srcOff)
        {
            _aes.CreateDecryptor().TransformBlock(src, srcOff, BLOCK_SIZE, dst, dstOff);
        }

        private void AesTransform(ref byte[] dst, int dstOff, byte[] src, int srcOff, EmeDirection direction)
        {
            switch (direction)
            {
                case EmeDirection.Decrypt:
                    AesDecrypt(ref dst, dstOff, src, srcOff);
                    return;
                case EmeDirection.Encrypt:
                    AesEncrypt(ref dst, dstOff, src, srcOff);
                    return;
            }
            Panic("unknown direction");
        }

        /// <summary>
        /// Starts from the AES encryption of an all-zero block and doubles it once per entry, so
        /// the first entry is already 2·L rather than L.
        /// </summary>
        private byte[][] TabulateL(int m)
        {
            var Li = new byte[BLOCK_SIZE];
            MemSet(Li, (byte)0, Li.Length);

            var tmp = new byte[BLOCK_SIZE];
            MemSet(tmp, (byte)0, Li.Length);

            AesEncrypt(ref tmp, 0, Li, 0);

            var L = new byte[m][];
            for (var i = 0; i < m; i++)
            {
                MultByTwo(ref tmp, tmp);
                L[i] = tmp.Copy();
            }

            return L;
        }

        // In-place multiplication
        // src and dst lengths must be 16 bytes
        // Multiplies by alpha, where alpha is the image of x in the quotient ring GF(2^128) / (x^128 + x^7 + x^2 + x + 1).
        private static void MultByTwo(ref byte[] dst, byte[] src)
        {
            // The third test is implied by the first two; the method only accepts 16-byte buffers.
            if (dst.Length != BLOCK_SIZE || src.Length != BLOCK_SIZE || dst.Length != src.Length)
            {
                Panic($"Buffer sizes must must be {BLOCK_SIZE}");
            }

            // The result is built in tmp and then copied, so callers can pass the same array as
            // both dst and src, as the doubling loops do.
            var tmp = new byte[BLOCK_SIZE];
            // Byte 0 is the lowest-order byte: each byte shifts left and takes the high bit of the
            // byte before it. The high bit of byte 15 folds back into byte 0 as 0x87; for example,
            // a src with only byte 15 = 0x80 yields byte 0 = 0x87 and all other bytes 0.
            tmp[0] = (byte)(2 * src[0]);
            if (src[15] >= 128)
            {
                tmp[0] ^= 1 * 128 + 1 * 4 + 1 * 2 + 1; // 0b10000111
            }
            for (var j = 1; j < BLOCK_SIZE; j++)
            {
                tmp[j] = (byte)(2 * src[j]);
                if (src[j - 1] >= 128)
                {
                    tmp[j]++;
                }
            }

            MemCpy(ref dst, 0, tmp, 0, tmp.Length);
        }

        // Return two equal-size input buffers xored together
        private static void XorBlocks(ref byte[] dst, byte[] in1, byte[] in2)
        {
            // Only the two inputs are compared; dst must be at least as long as in1, or the loop
            // throws IndexOutOfRangeException.
            if (in1.Length != in2.Length)
            {
                Panic($"len(in1)={in1.Length} is not equal to len(in2)={in2.Length}");
            }

            for (var i = 0; i < in1.Length; i++)
            {
                dst[i] = (byte)(in1[i] ^ in2[i]);
            }
        }

        // copy from src array to dst array
        private static void MemCpy<T>(ref T[] dst, int dstOff, T[] src, int srcOff, int len)
        {
            Array.Copy(src, srcOff, dst, dstOff, len);
        }

        // replacement for Array.Clear (initialize with value)
        private static void MemSet<T>(T[] buffer, T value, int length)
        {
            for (var i = 0; i < length; i++)
            {
                buffer[i] = value;
            }
        }

        /// <summary>
        /// Every size or direction check in this class surfaces as a CryptographicException.
        /// </summary>
        private static void Panic(string message) => throw new CryptographicException(message);
    }
}
