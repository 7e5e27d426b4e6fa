using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.Services;
using EvriLix.SyncEngine.Operations.Local;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Win32.SafeHandles;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 018: the pin scanner finds the files whose data presence drifted from their pin state and asks
/// for the matching hydration or dehydration.
/// </summary>
public class SyncEnginePinScanTests
{
    private static readonly LocalPath Root = LocalPath.Parse(@"C:\Locker\My Files");

    // One fake for every collaborator: a small file tree, the sync root and the requestor.
    public class Fake : DispatchProxy
    {
        public Dictionary<LocalPath, FileAttributesEx> Files = new();
        public Dictionary<LocalPath, FileAttributesEx> Dirs = new();
        public List<object> Requested = new();

        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            "get_MyFilesDir" => Root,
            "GetSyncRootDriveHandle" => new SafeHandleReference(new SafeFileHandle(IntPtr.Zero, false)),
            "OpenHandle" => new SafeFileHandle(IntPtr.Zero, false),
            "GetFilePathByHandle" => Root,
            "GetFileId" => new FileId(((LocalPath)args[0]).ToString().Length),
            "EnumerateFiles" => Files.Keys.Where(f => Equals(f.Parent, args[0])).ToList(),
            "EnumerateDirectories" => Dirs.Keys.Where(d => Equals(d.Parent, args[0])).ToList(),
            "GetAttributes" => Files.TryGetValue((LocalPath)args[0], out var a) ? a : Dirs[(LocalPath)args[0]],
            "RequestSpecificOperation" => Add(args[0]),
            _ => throw new NotSupportedException(method.Name),
        };

        private object Add(object input)
        {
            Requested.Add(input);
            return null;
        }
    }

    [Fact]
    public void ScanNow_HydratesPinnedPlaceholdersAndDehydratesUnpinnedFiles_SkippingExcludedFolders()
    {
        var fileOps = DispatchProxy.Create<IFileOperationWrapper, Fake>();
        var fake = (Fake)(object)fileOps;
        fake.Files[Root.Combine("pinned.txt")] = FileAttributesEx.Pinned | FileAttributesEx.Offline;
        fake.Files[Root.Combine("unpinned.txt")] = FileAttributesEx.Unpinned;
        fake.Files[Root.Combine("in-step.txt")] = FileAttributesEx.Pinned;
        fake.Dirs[Root.Combine("excluded")] = FileAttributesEx.Directory | FileAttributesEx.PinStateExcluded;
        fake.Files[Root.Combine("excluded").Combine("skip.txt")] = FileAttributesEx.Pinned | FileAttributesEx.Offline;

        var requestor = DispatchProxy.Create<IOperationRequestor, Fake>();
        var scanner = new PinScannerService(
            DispatchProxy.Create<ISyncRootPathProvider, Fake>(), DispatchProxy.Create<ISpecialDirsHandler, Fake>(), fileOps,
            new Lazy<IOperationRequestor>(requestor), NullLogger<PinScannerService>.Instance);

        scanner.ScanNow();

        var requested = ((Fake)(object)requestor).Requested;
        Assert.Equal(2, requested.Count);
        Assert.Equal(new FileId(Root.Combine("pinned.txt").ToString().Length), Assert.IsType<ProactiveHydrateInput>(requested[0]).FileId);
        Assert.Equal(new FileId(Root.Combine("unpinned.txt").ToString().Length), Assert.IsType<DehydrateInput>(requested[1]).FileId);
    }
}
