using System.Runtime.InteropServices;

namespace EvriLix.Shared.Data;

/// <summary>
/// The V3 placeholder identity: the blob stored with each placeholder, so its layout is fixed.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct FileIdentity
{
    public Guid Id;
    public Guid LockerId;
    public long ModTime;
}
