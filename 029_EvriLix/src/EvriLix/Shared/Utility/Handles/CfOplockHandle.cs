using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Windows.Win32;
using Windows.Win32.Foundation;

namespace EvriLix.Shared.Utility.Handles;

/// <summary>
/// A protected handle opened with an oplock (CfOpenFileWithOplock), closed with CfCloseHandle. Its Win32 file
/// handle is reached only through a reference (<see cref="GetOplockReference"/>), which keeps the oplock from
/// breaking it meanwhile.
/// </summary>
public sealed class CfOplockHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public CfOplockHandle(nint protectedHandle) : base(true)
    {
        SetHandle(protectedHandle);
    }

    public CfOplockHandleReference GetOplockReference() => new(this);

    protected override bool ReleaseHandle()
    {
        PInvoke.CfCloseHandle((HANDLE)handle);
        return true;
    }
}

/// <summary>
/// A reference on a <see cref="CfOplockHandle"/> (CfReferenceProtectedHandle), released on Dispose; converts to a
/// SafeHandle over the Win32 file handle, which it does not own.
/// </summary>
public sealed class CfOplockHandleReference : IDisposable
{
    private readonly CfOplockHandle _oplockHandle;
    private bool _referenced;

    public CfOplockHandleReference(CfOplockHandle oplockHandle)
    {
        _oplockHandle = oplockHandle;
        _referenced = PInvoke.CfReferenceProtectedHandle((HANDLE)oplockHandle.DangerousGetHandle());
        if (!_referenced)
        {
            throw new ObjectDisposedException(nameof(CfOplockHandle), "The oplock of the handle was broken.");
        }
    }

    public static explicit operator SafeHandle(CfOplockHandleReference reference) =>
        new SafeFileHandle(PInvoke.CfGetWin32HandleFromProtectedHandle((HANDLE)reference._oplockHandle.DangerousGetHandle()), false);

    public void Dispose()
    {
        if (_referenced)
        {
            _referenced = false;
            PInvoke.CfReleaseProtectedHandle((HANDLE)_oplockHandle.DangerousGetHandle());
        }
    }
}
