/*
 * Adapts a FileInfo to the WrappedFileInfo record by forwarding Exists, Attributes and LinkTarget
 * to it. Each value comes from FileInfo, which caches file state until it is refreshed.
 */
using System.IO;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

internal record WrappedFileInfoImpl : WrappedFileInfo
{
    private readonly FileInfo _info;
    public WrappedFileInfoImpl(FileInfo info)
    {
        _info = info;
    }
    public override bool Exists => _info.Exists;
    public override FileAttributes Attributes => _info.Attributes;
    public override string? LinkTarget => _info.LinkTarget;
}
