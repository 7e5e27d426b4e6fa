using System;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using Xunit;

namespace EvriLix.Tests;

public class SharedDataTests
{
    [Fact]
    public void LocalPath_ParsesCombinesAndWalksUp()
    {
        var root = LocalPath.Parse(@"C:\Lockers");
        var file = root.Join("Docs", "a.txt");

        Assert.Equal(@"C:\Lockers\Docs\a.txt", file.ToString());
        Assert.Equal("a.txt", file.Name);
        Assert.Equal(@"C:\Lockers\Docs", file.Parent.ToString());
        Assert.Equal(file, root.Combine(@"docs/A.TXT"));
        Assert.Null(LocalPath.Parse(@"C:\").Parent);
        Assert.Equal(@"\\?\C:\Lockers", root.ForWin32());
    }

    [Fact]
    public void LocalPath_IsUnderStopsAtNameBoundaryAndRejectsNetworkPaths()
    {
        var root = LocalPath.Parse(@"C:\a");

        Assert.True(LocalPath.Parse(@"C:\A\b").IsUnder(root));
        Assert.False(LocalPath.Parse(@"C:\ab").IsUnder(root));
        Assert.False(root.IsUnder(root));
        Assert.Throws<ArgumentException>(() => LocalPath.Parse(@"\\server\share\x"));
        Assert.Throws<InvalidOperationException>(() => default(LocalPath).Name);
    }

    [Fact]
    public void FileId_ReadsFromBytesAndHalves()
    {
        Assert.Equal((FileId)0x0000000100000002L, FileId.From(2, 1));
        Assert.Equal((FileId)0x1234L, (FileId)(ReadOnlySpan<byte>)(byte[])(FileId)0x1234L);

        var wide = new byte[16];
        wide[8] = 1;
        Assert.Throws<InvalidOperationException>(() => (FileId)(ReadOnlySpan<byte>)wide);
    }

    [Fact]
    public void ContentHash_ComparesBytesByContent()
    {
        var a = new ContentHash { HashType = default, Value = [1, 2, 3] };
        var b = new ContentHash { HashType = default, Value = [1, 2, 3] };

        Assert.Equal(a, b);
        Assert.Equal(a.GetHashCode(), b.GetHashCode());
        Assert.NotEqual(a, new ContentHash { HashType = default, Value = [1, 2, 4] });
    }

    [Fact]
    public void KeyPairLoadResult_TellsTheThreeOutcomesApart()
    {
        Assert.True(KeyPairLoadResult.GetNoIdentity().IsAuthorized);
        Assert.True(KeyPairLoadResult.GetNoIdentity().EmptyIdentity);
        Assert.False(KeyPairLoadResult.GetUnauthorized().IsAuthorized);

        var pair = new UserKeyPair(Guid.NewGuid(), [1], [2], [3], [4], "info", DateTimeOffset.UnixEpoch, "1");
        Assert.True(KeyPairLoadResult.GetSuccess(pair).IsSuccessWithIdentity);
    }

    [Fact]
    public void UserKeyPair_UnlocksWithASecretAndClearsIt()
    {
        var locked = new UserKeyPair(Guid.NewGuid(), [1], [2], [3], [4], "info", DateTimeOffset.UnixEpoch, "1");
        var unlocked = new UserKeyPair(locked, SecureValue.Create(new byte[] { 7, 8, 9 }));

        Assert.False(locked.IsUnlocked());
        Assert.True(unlocked.IsUnlocked());
        using (var bytes = unlocked.Secret.GetSecureByteArray())
        {
            Assert.Equal(new byte[] { 7, 8, 9 }, bytes.Buffer);
        }

        var secret = unlocked.Secret;
        unlocked.ClearSecret();
        unlocked.ClearSecret();
        Assert.False(unlocked.IsUnlocked());
        Assert.Throws<ObjectDisposedException>(() => secret.GetSecureByteArray());
    }

    [Fact]
    public void NodeDestination_PointsIntoTheMountedRootWhenThereIsOne()
    {
        var identity = new FileIdentityV4 { NodeId = Guid.NewGuid(), JournalId = Guid.NewGuid(), Sequence = 5 };

        var plain = NodeDestination.From(identity, "x");
        Assert.Equal(identity.JournalId, plain.JournalId);
        Assert.Equal(identity.NodeId, plain.ParentId);
        Assert.Equal(new NodeReference(identity.JournalId, 5), NodeReference.From(identity));

        var mounted = identity with { MountedRootJournalId = Guid.NewGuid(), MountedRootSequence = 9 };
        Assert.Equal(mounted.MountedRootJournalId, NodeDestination.From(mounted, "x").ParentId);
        Assert.Equal(new NodeReference(mounted.MountedRootJournalId, 9), NodeReference.FromMountedRoot(mounted));
        Assert.True(default(FileIdentityV4).BindsNoNode);
        Assert.False(identity.BindsNoNode);
    }

    [Fact]
    public void UploadJobInfo_FollowsProgressAndComparesByIdAndStatus()
    {
        var progress = new R3.Subject<double>();
        var id = Guid.NewGuid();
        UploadJobInfo Job(JobStatus status) => new()
        {
            Id = id, CreationTime = DateTime.UtcNow, Path = "p", Status = status, Failure = null,
            IsFile = true, Size = 1, UploadProgress = progress, UploadStatus = R3.Observable.Empty<UploadJobStatus>(),
        };

        using var job = Job(JobStatus.Created);
        progress.OnNext(0.5);
        Assert.Equal(0.5, job.CurrentProgress);
        Assert.Equal(job, Job(JobStatus.Created));
        Assert.NotEqual(job, Job(JobStatus.Paused));
    }

    [Fact]
    public void FileTreeFile_CopyOwnsItsKeyMaterial()
    {
        var file = new FileTreeFile
        {
            Path = "a", Id = Guid.NewGuid(), LockerId = Guid.NewGuid(), ModTime = 1, Checksum = "c",
            IV = [1], Key = [2], Size = 3, Tag = [4], Url = Guid.NewGuid(),
        };

        var copy = file with { Path = "b" };
        copy.Key[0] = 9;

        Assert.Equal(2, file.Key[0]);
        Assert.Equal(file.Id, copy.Id);
    }

    [Fact]
    public void TracedNode_IsAliveOnlyForResolutionsThatKeepTheNode()
    {
        Assert.True(new TracedNode(null, TraceResolution.InPlace).IsAlive);
        Assert.True(new TracedNode(null, TraceResolution.SoftDeleted).IsAlive);
        Assert.False(new TracedNode(null, TraceResolution.HardDeleted).IsAlive);
        Assert.False(new TracedNode(null, TraceResolution.NotFound).IsAlive);
    }
}
