using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Melranex.Communication.Ipc.Data;

namespace EvriLix.Core.Models
{
    /// <summary>
    /// Provides support for cleaning up sensitive fields automatically
    /// and wrapping said data securily using the OS mechanism.
    /// </summary>
    public class SecureValue : IDisposable
    {
        private bool _disposed = false;

        /// <summary>
        /// Entropy used to unwrap the value.
        /// </summary>
        private readonly byte[] _entropy;

        /// <summary>
        /// Secured value.
        /// </summary>
        private readonly byte[] _secret;

        /// <summary>
        /// Gets the length of the secret.
        /// </summary>
        public int Length { get; }

        private SecureValue(byte[] value)
        {
            // Taken before protection, so this is the plaintext byte count, not the size of
            // _secret.
            this.Length = value.Length;

            // Entirely random entropy for each value. You cannot
            // reveal value even if the entropy is known.
            this._entropy = Guid.NewGuid().ToByteArray();

            // Encrypt the value with random entropy so it is never
            // kept in memory in plain form.
            this._secret = ProtectedData.Protect(value, this._entropy, DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Hands over the protected bytes with their entropy under the same CurrentUser scope,
        /// which unprotecting needs.
        /// </summary>
        public SecureByteArray GetSecureByteArray() => new SecureByteArray(_secret, _entropy, DataProtectionScope.CurrentUser, false);

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public static SecureValue CreateAndDisposeSource(SecureByteArray value)
        {
            try
            {
                return SecureValue.Create(value);
            }
            finally
            {
                // The source is disposed even when Create throws; a null source still fails inside
                // Create.
                value?.Dispose();
            }
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        public static SecureValue CreateAndDisposeSource(SecureString value)
        {
            try
            {
                return SecureValue.Create(value);
            }
            finally
            {
                value?.Dispose();
            }
        }

        public static SecureValue CreateAndDisposeSource(byte[] value)
        {
            try
            {
                return SecureValue.Create(value);
            }
            finally
            {
                if (value != null) SecureByteArray.Zero(value);
            }
        }

        public static SecureValue Create(SecureByteArray value) => Create(value.Buffer);

        public static SecureValue Create(SecureString value)
        {
            byte[] unwrappedArray = null;
            try
            {
                unwrappedArray = SecureStringToBytes(value);

                return SecureValue.Create(unwrappedArray);
            }
            finally
            {
                // The plain intermediate bytes are wiped once protected, also when protection
                // fails.
                if (unwrappedArray != null) SecureByteArray.Zero(unwrappedArray);
            }
        }

        public static SecureValue Create(byte[] value)
        {
            return new SecureValue(value);
        }

        private static byte[] SecureStringToBytes(SecureString value)
        {
            // https://docs.microsoft.com/en-us/dotnet/api/system.security.securestring.insertat#remarks
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                // Re-encodes the UTF-16 characters as UTF-8, so Length counts UTF-8 bytes rather
                // than characters; for example, "é" gives 2 bytes.
                return Encoding.UTF8.GetBytes(Marshal.PtrToStringUni(valuePtr));
            }
            finally
            {
                // Runs even when conversion or encoding throws, so the unmanaged copy of the
                // characters is wiped before it is freed.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls do nothing. The finalizer path leaves the arrays alone; only an
            // explicit Dispose zeroes them.
            if (_disposed) return;

            if (disposing)
            {
                // All memory is zeroed out.
                if (this._entropy != null) SecureByteArray.Zero(this._entropy);
                if (this._secret != null) SecureByteArray.Zero(this._secret);
            }

            _disposed = true;
        }

        ~SecureValue()
        {
            // Dispose all the unmanaged resources in this
            // instance in the finalizer method ('destructor')
            Dispose(false);
        }

        public void Dispose()
        {
            // Pass true for a disposing parameter and dispose all
            // the managed and unmanaged resources in this instance
            Dispose(true);

            // Prevent the finalizer from calling Dispose(Boolean) again
            GC.SuppressFinalize(this);
        }
    }
}
