using System;
using System.Runtime.InteropServices;
using System.Security;

namespace EvriLix.Shared.Core.Utility;

/// <summary>
/// The characters of a <see cref="SecureString"/>, copied to unmanaged memory for as long as they are needed, so
/// that they can be read as a span and never stand in a managed string. Dispose zeroes and frees the copy.
/// </summary>
public sealed unsafe class UnmanagedSecureString : IDisposable
{
    private IntPtr _characters;

    public UnmanagedSecureString(SecureString secureString)
    {
        Length = secureString.Length;
        _characters = Marshal.SecureStringToGlobalAllocUnicode(secureString);
    }

    public int Length { get; }

    public ReadOnlySpan<char> Value
    {
        get
        {
            ObjectDisposedException.ThrowIf(_characters == IntPtr.Zero, this);
            return new ReadOnlySpan<char>((void*)_characters, Length);
        }
    }

    public static implicit operator ReadOnlySpan<char>(UnmanagedSecureString secureString) => secureString.Value;

    public void Dispose()
    {
        if (_characters == IntPtr.Zero)
            return;

        Marshal.ZeroFreeGlobalAllocUnicode(_characters);
        _characters = IntPtr.Zero;
    }
}
