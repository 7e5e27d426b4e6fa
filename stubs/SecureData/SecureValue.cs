// Stand-in for the maker's secure-data library (Melranex.SecureData; also imported as BrareVan.SecureData and
// MelranexSecurity.SecureData): a secret that is never held in plain form. On Windows it is protected with DPAPI
// under the scope asked for; elsewhere it is masked with a random pad of its own length. Dispose zeroes it.
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Melranex.SecureData
{
    public sealed class SecureValue : IDisposable, IAsyncDisposable
    {
        private readonly byte[] _entropy;
        private readonly byte[] _secret;
        private readonly DataProtectionScope _scope;
        private bool _disposed;

        private SecureValue(byte[] value, DataProtectionScope scope)
        {
            Length = value.Length;
            _scope = scope;
            if (OperatingSystem.IsWindows())
            {
                _entropy = RandomNumberGenerator.GetBytes(16);
                _secret = ProtectedData.Protect(value, _entropy, scope);
            }
            else
            {
                _entropy = RandomNumberGenerator.GetBytes(value.Length);
                _secret = new byte[value.Length];
                for (int i = 0; i < value.Length; i++) _secret[i] = (byte)(value[i] ^ _entropy[i]);
            }
        }

        /// <summary>The length of the plain secret.</summary>
        public int Length { get; }

        public static SecureValue Create(byte[] value, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            return new SecureValue(value, scope);
        }

        public static SecureValue Create(SecureByteArray value, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            return new SecureValue(value.Buffer, scope);
        }

        /// <summary>Takes the characters of <paramref name="value"/> as UTF-8 bytes.</summary>
        public static SecureValue Create(SecureString value, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            IntPtr chars = IntPtr.Zero;
            byte[] bytes = null;
            try
            {
                chars = Marshal.SecureStringToGlobalAllocUnicode(value);
                bytes = Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(chars, value.Length));
                return new SecureValue(bytes, scope);
            }
            finally
            {
                if (chars != IntPtr.Zero) Marshal.ZeroFreeGlobalAllocUnicode(chars);
                SecureByteArray.Zero(bytes);
            }
        }

        /// <summary>Creates the value, then zeroes the source array, also when creating fails.</summary>
        public static SecureValue CreateAndDisposeSource(byte[] sourceValue, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            try
            {
                return Create(sourceValue, scope);
            }
            finally
            {
                SecureByteArray.Zero(sourceValue);
            }
        }

        public static SecureValue CreateAndDisposeSource(SecureByteArray value, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            try
            {
                return Create(value, scope);
            }
            finally
            {
                value?.Dispose();
            }
        }

        public static SecureValue CreateAndDisposeSource(SecureString value, DataProtectionScope scope = DataProtectionScope.CurrentUser)
        {
            try
            {
                return Create(value, scope);
            }
            finally
            {
                value?.Dispose();
            }
        }

        /// <summary>The plain secret in a buffer that the caller disposes.</summary>
        public SecureByteArray GetSecureByteArray(bool pinned = false)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            var result = new SecureByteArray(Length, pinned);
            if (OperatingSystem.IsWindows())
            {
                byte[] plain = ProtectedData.Unprotect(_secret, _entropy, _scope);
                Array.Copy(plain, result.Buffer, Length);
                SecureByteArray.Zero(plain);
            }
            else
            {
                for (int i = 0; i < Length; i++) result.Buffer[i] = (byte)(_secret[i] ^ _entropy[i]);
            }

            return result;
        }

        /// <summary>An independent copy of the secret, that the caller disposes.</summary>
        public SecureValue Clone()
        {
            using var plain = GetSecureByteArray();
            return Create(plain, _scope);
        }

        public void Dispose()
        {
            if (_disposed) return;
            SecureByteArray.Zero(_entropy);
            SecureByteArray.Zero(_secret);
            _disposed = true;
        }

        public System.Threading.Tasks.ValueTask DisposeAsync()
        {
            Dispose();
            return default;
        }
    }
}
