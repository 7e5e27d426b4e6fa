// Stand-in for the maker's secure-data library (Melranex.SecureData; also imported as BrareVan.SecureData and
// MelranexSecurity.SecureData): a byte buffer that is zeroed when it is disposed.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Melranex.SecureData
{
    public sealed class SecureByteArray : IDisposable, IAsyncDisposable
    {
        private bool _disposed;

        public SecureByteArray(int length, bool pinned = false)
        {
            // A pinned buffer is never moved by the garbage collector, so no stray copy of the secret is left behind.
            Buffer = pinned ? GC.AllocateArray<byte>(length, pinned: true) : new byte[length];
        }

        public SecureByteArray(byte[] buffer)
        {
            Buffer = buffer ?? throw new ArgumentNullException(nameof(buffer));
        }

        /// <summary>The plain bytes; zeroed on dispose.</summary>
        public byte[] Buffer { get; }

        public int Length => Buffer.Length;

        /// <summary>Overwrites the array with zeros in a way that the JIT does not optimise away.</summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void Zero(byte[] array)
        {
            if (array == null) return;
            Array.Clear(array, 0, array.Length);
        }

        public void Dispose()
        {
            if (_disposed) return;
            Zero(Buffer);
            _disposed = true;
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
