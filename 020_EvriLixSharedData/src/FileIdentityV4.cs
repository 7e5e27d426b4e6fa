using System.Runtime.InteropServices;

namespace EvriLix.Shared.Data;

/// <summary>
/// The V4 placeholder identity: the blob stored with each placeholder, so its layout is fixed. The
/// mounted root fields stay empty for items outside a mounted root.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct FileIdentityV4
{
    public Guid NodeId;
    public Guid JournalId;
    public long Sequence;
    public Guid MountedRootJournalId;
    public long MountedRootSequence;

    /// <summary>
    /// A default identity, such as one read from a callback without an identity, names no node.
    /// </summary>
    public readonly bool BindsNoNode => NodeId == Guid.Empty;
}
