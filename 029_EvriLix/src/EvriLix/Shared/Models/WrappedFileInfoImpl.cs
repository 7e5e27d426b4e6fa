/*
 * Adapts a FileInfo to the WrappedFileInfo abstraction by forwarding existence, attributes and
 * link target to the wrapped instance.
 */
using System.IO;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Models;

internal record WrappedFileInfoImpl : WrappedFileInfo
{
    private readonly FileInfo _info;

    public WrappedFileInfoImpl(FileInfo info)
    {
        _info = info;
    }

    /// <summary>
    /// FileInfo caches its state, so these values can be stale until Refresh is called on it.
    /// </summary>
    public override bool Exists => _info.Exists;

    public override FileAttributes Attributes => _info.Attributes;

    public override string? LinkTarget => _info.LinkTarget;
}
