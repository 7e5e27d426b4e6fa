using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using EvriLix.Encryption;
using EvriLix.JobsModule;
using EvriLix.JobsModule.Services;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace EvriLix.Tests;

public class JobsTests
{
    [Fact]
    public async Task FileEncryptor_EncryptsAFileIntoChunksThatDecryptBackToIt()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<EncryptionModule.V3>();
        var sodium = builder.Build().Resolve<ISodium>();
        var content = RandomNumberGenerator.GetBytes(10 * 1024 * 1024 + 12345);
        var path = Path.GetTempFileName();
        await File.WriteAllBytesAsync(path, content);
        try
        {
            var job = new UploadJob { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = path, Size = content.Length, ModTime = 0, IsFile = true };
            job.ChunksToUpload = [new FileChunk { Url = "u1", PartNumber = 1 }, new FileChunk { Url = "u2", PartNumber = 2 }];

            var uploaded = new MemoryStream();
            await using (var stream = File.OpenRead(path))
            {
                await foreach (var (chunk, _) in new FileEncryptor(sodium).EncryptFile(job, stream, CancellationToken.None))
                {
                    uploaded.Write(chunk.EncryptedBuffer);
                }
            }

            Assert.Equal(10 * 1024 * 1024, job.ChunksToUpload[0].EncryptedBuffer.Length);
            Assert.Equal(12345, job.ChunksToUpload[1].EncryptedBuffer.Length);
            uploaded.Position = 0;
            await using var decryptor = OpenSslAesStream.GetDecryptor(uploaded, CryptoStreamMode.Read, job.Secret, job.Nonce, job.Tag);
            var downloaded = new MemoryStream();
            await decryptor.CopyToAsync(downloaded);
            Assert.Equal(content, downloaded.ToArray());
        }
        finally
        {
            File.Delete(path);
        }
    }

    /// <summary>Records each call as "Name:arg,arg" (an array as its length) and completes at once.</summary>
    public class Recorder : DispatchProxy
    {
        public List<string> Calls = new();

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add(method.Name + ":" + string.Join(",", args.Select(a => a is Array array ? array.Length.ToString() : a?.ToString())));
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }
    }

    [Fact]
    public async Task JobManager_CancelsABatchWhileStopped_AndHandsItToThePoolsOnceStarted()
    {
        T Fake<T>() => DispatchProxy.Create<T, Recorder>();
        var uploads = Fake<IJobPool<UploadJob>>();
        var appState = Fake<IApplicationStateManager>();
        var manager = new JobManager(new JobsReadWriter(), uploads, Fake<IJobPool<RenameJob>>(), Fake<IJobPool<DeleteJob>>(),
            Fake<IJobPool<DownloadJob>>(), Fake<IJobPool<DeleteLockerJob>>(), Fake<IJobPool<CreateLockerJob>>(),
            Fake<IJobPool<RenameLockerJob>>(), appState, Fake<IMediator>());
        UploadJob NewUpload() => new() { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = @"C:.txt", Size = 1, ModTime = 0, IsFile = true };

        var early = NewUpload();
        await manager.AddBatch([early], [], []);
        Assert.Equal(JobStatus.Cancelled, early.Status);
        Assert.Empty(((Recorder)(object)uploads).Calls);

        await manager.Start();
        await manager.AddBatch([NewUpload()], [], []);
        Assert.Equal(["ChangeSyncState:Paused,False"], ((Recorder)(object)appState).Calls);
        Assert.Equal(["AddRange:1"], ((Recorder)(object)uploads).Calls);
    }

    [Fact]
    public void FileOperationRequestHandlerFactory_SendsAFileChangedOnDisk_ToTheUploadHandler()
    {
        // A changed file outside the root, whose read handle opens.
        var calls = new List<object>();
        var upload = new UploadFileOperationHandler(null, null, null, null, null, null, null, null);
        var factory = new FileOperationRequestHandlerFactory(SysTrayTests.Recorder.For<ISyncRootPathProvider>(calls, new() { ["IsInRoot"] = false }), null, null,
            NullLogger<FileOperationRequestHandlerFactory>.Instance, null, SysTrayTests.Recorder.For<IFileOperationWrapper>(calls),
            upload, null, null, null, null, new NullOperationHandler(), null);

        var path = @"C:\Lockers\Docs\a.txt";
        Assert.Same(upload, factory.ResolveRequestHandler(new FileOperationRequest(FileOperation.UpdateContents, path, path)));
    }

    [Fact]
    public void JobsReadWriter_ListsAFailedJobAsFailed_UntilAnUploadOfTheSameFileSucceeds()
    {
        var writer = new JobsReadWriter();
        UploadJob NewUpload() => new() { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = @"C:\Lockers.txt", Size = 1, ModTime = 0, IsFile = true };

        var failing = NewUpload();
        writer.AddJob(failing);
        Assert.Single(writer.ActiveJobs);

        failing.Failure = new IOException("disk gone");
        failing.FinishWithStatus(JobStatus.Failed);
        Assert.Empty(writer.ActiveJobs);
        Assert.Equal(failing.Id, Assert.Single(writer.FailedJobs).Id);

        var retry = NewUpload();
        writer.AddJob(retry);
        retry.FinishWithStatus(JobStatus.Successful);
        Assert.Empty(writer.FailedJobs);
        Assert.Equal(retry.Id, Assert.Single(writer.SuccessfulJobs).Id);
        Assert.Equal(1, writer.CompletedJobCount);
    }

    [Fact]
    public async Task JobsReadWriter_FollowsAJobPastItsFirstChange_UntilItFinishes()
    {
        var writer = new JobsReadWriter();
        var job = new UploadJob { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = @"C:\Lockers\a.txt", Size = 1, ModTime = 0, IsFile = true };
        writer.AddJob(job);

        await job.Pause();
        Assert.Single(writer.PausedJobs);

        job.Failure = new OperationCanceledException();
        job.FinishWithStatus(JobStatus.Failed);
        Assert.Empty(writer.PausedJobs);
        Assert.Equal(job.Id, Assert.Single(writer.FailedJobs).Id);
    }

    [Fact]
    public async Task Job_KeepsItsFinalStatus_WhenPausedOrCancelledAfterItFinished()
    {
        var job = new UploadJob { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = @"C:\Lockers\a.txt", Size = 1, ModTime = 0, IsFile = true };
        job.FinishWithStatus(JobStatus.Success);

        await job.Pause();
        await job.Cancel();
        Assert.Equal(JobStatus.Success, job.Status);
    }

    private static (CreateLockerJobPool Pool, Recorder Writer) NewCreateLockerJobPool()
    {
        T Fake<T>() => DispatchProxy.Create<T, Recorder>();
        var writer = Fake<IJobsWriter>();
        var pool = new CreateLockerJobPool(Fake<IFailureJobPool>(), Fake<ILockerCreator>(), Fake<IExceptionHandler<CreateLockerJobPool>>(),
            Fake<IFileOperationWrapper>(), Fake<IFileTreeManager>(), Fake<ICloudFilterApi>(), NullLogger<CreateLockerJobPool>.Instance,
            writer, Fake<IPathHashConverter>());
        return (pool, (Recorder)(object)writer);
    }

    private static CreateLockerJob NewLocker(string name) => new()
    {
        FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = @"C:\Lockers\" + name, LockerName = name, ModTime = 0,
    };

    [Fact]
    public async Task CreateLockerJobPool_TakesEveryNewLockerOfACall_AlsoPastTheTenth()
    {
        var (pool, writer) = NewCreateLockerJobPool();

        await pool.AddRange(Enumerable.Range(1, 12).Select(i => NewLocker("L" + i)).ToArray());
        Assert.Equal(12, writer.Calls.Count(c => c.StartsWith("AddJob:")));
    }

    [Fact]
    public async Task JobPool_DiscardsOnlyTheDuplicateOfABatch_AndRecordsTheJobsAroundIt()
    {
        var (pool, writer) = NewCreateLockerJobPool();

        await pool.AddRange([NewLocker("A"), NewLocker("B"), NewLocker("A"), NewLocker("C")]);
        Assert.Equal(3, writer.Calls.Count(c => c.StartsWith("AddJob:")));
    }

    [Fact]
    public async Task RenameAmendmentHandler_PostponesALockerRenameBehindTheLockersCreation()
    {
        var locker = NewLocker("Docs");
        var handler = new RenameAmendmentHandler(
            SysTrayTests.Recorder.For<IJobPool<UploadJob>>(new List<object>(), new() { ["get_JobsInProgress"] = new ConcurrentDictionary<string, UploadJob>() }),
            SysTrayTests.Recorder.For<IJobPool<CreateLockerJob>>(new List<object>(), new() { ["get_JobsInProgress"] = new ConcurrentDictionary<string, CreateLockerJob> { [locker.Path] = locker } }),
            NullLogger<RenameAmendmentHandler>.Instance,
            SysTrayTests.Recorder.For<ISyncRootPathProvider>(new List<object>(), new() { ["IsInRoot"] = true }));
        var rename = new FileOperationRequest(FileOperation.Rename, @"C:\Lockers\Papers", locker.Path);

        var result = await handler.Handle(rename, [rename]);

        Assert.Empty(result.ImmediateRun);
        Assert.Equal((locker, rename), Assert.Single(result.PostponedRun));
    }

    [Fact]
    public async Task ChunksJoinBlock_PassesAJobOnOnceItsChunksArrived_AndCompletesWhenCompleted()
    {
        var block = ChunksJoinBlock.CreateJoinChunksBlock(maxCapacity: 5);
        var job = new UploadJob { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = @"C:\Lockers\a.txt", Size = 1, ModTime = 0, IsFile = true };
        job.ChunksToUpload = [new FileChunk { Url = "u1", PartNumber = 1 }];

        await block.SendAsync((job, job.ChunksToUpload[0]));
        Assert.Same(job, await block.ReceiveAsync(TimeSpan.FromSeconds(5)));

        block.Complete();
        Assert.Same(block.Completion, await Task.WhenAny(block.Completion, Task.Delay(TimeSpan.FromSeconds(5))));
    }

    /// <summary>Answers ToTreePath with the local path itself, and every other call with null.</summary>
    public class LocalPathAsTreePath : DispatchProxy
    {
        protected override object Invoke(MethodInfo method, object[] args) => method.Name == "ToTreePath" ? args[0].ToString() : null;
    }

    [Fact]
    public void RenameTreeModifier_RenamesAFolderTwiceInABatch_AndMovesWhatItHoldsToTheLastName()
    {
        T Fake<T>() => DispatchProxy.Create<T, Recorder>();
        var lockerId = Guid.NewGuid();
        var folder = new FileTreeDirectory { Path = @"C:\Lockers\L\A", Id = Guid.NewGuid(), LockerId = lockerId, ModTime = 1 };
        var sub = new FileTreeDirectory { Path = @"C:\Lockers\L\A\Sub", Parent = folder, Id = Guid.NewGuid(), LockerId = lockerId, ModTime = 1 };
        folder.Children["Sub"] = sub;
        var tree = new Dictionary<Guid, FileTreeNode> { [folder.Id] = folder, [sub.Id] = sub };
        RenameJob Rename(string from, string to) => new()
        {
            FileId = folder.Id, LockerId = lockerId, OldPath = from, Path = to, ModTime = 1, IsMove = false, IsFile = false,
        };
        var jobs = new[] { Rename(@"C:\Lockers\L\A", @"C:\Lockers\L\B"), Rename(@"C:\Lockers\L\B", @"C:\Lockers\L\C") };

        new RenameTreeModifier(NullLogger<RenameTreeModifier>.Instance, DispatchProxy.Create<ISyncRootPathProvider, LocalPathAsTreePath>(),
            Fake<IExceptionHandler<RenameTreeModifier>>(), Fake<IFileTreeIntegrityService>(), Fake<IPathHashConverter>()).ApplyRenameToTree(tree, jobs);

        Assert.All(jobs, job => Assert.Null(job.Failure));
        Assert.Equal(@"C:\Lockers\L\C", tree[folder.Id].Path);
        Assert.Equal(@"C:\Lockers\L\C\Sub", tree[sub.Id].Path);
    }

    [Fact]
    public async Task ThumbnailEncryptor_EncryptsTheFilesThumbnail_UnderTheKeyIvAndTagItStoresOnTheJob()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<EncryptionModule.V3>();
        var sodium = builder.Build().Resolve<ISodium>();
        var image = Path.GetTempFileName() + ".png";
        using (var source = new ImageMagick.MagickImage(ImageMagick.MagickColors.Blue, 800, 400))
        {
            await source.WriteAsync(image, ImageMagick.MagickFormat.Png);
        }

        try
        {
            var generator = new EvriLix.Thumbnails.ThumbnailGenerator();
            var job = new UploadJob { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = image, Size = 1, ModTime = 0, IsFile = true };
            job.ThumbnailUploadData.Chunk = new FileChunk { Url = "t", PartNumber = 1 };

            await new ThumbnailEncryptor(sodium, generator, null, NullLogger<ThumbnailEncryptor>.Instance, null).EncryptThumbnail(job);

            var data = job.ThumbnailUploadData;
            await using var decryptor = OpenSslAesStream.GetDecryptor(new MemoryStream(data.Chunk.EncryptedBuffer), CryptoStreamMode.Read, data.Key, data.IV, data.Tag);
            var thumbnail = new MemoryStream();
            await decryptor.CopyToAsync(thumbnail);
            Assert.Equal(await generator.RetrieveThumbnail(image), thumbnail.ToArray());
        }
        finally
        {
            File.Delete(image);
        }
    }

    [Fact]
    public async Task ChangeAwareStream_ReadsTheFile_AndFailsWhenTheJournalShowsAContentChangeSinceTheUsn()
    {
        var path = Path.GetTempFileName();
        try
        {
            File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5 });
            using var handle = File.OpenHandle(path);
            var journal = new JournalSinceUsn();

            // Only an attribute change since the USN: the bytes read are the planned state.
            journal.Changes = new[] { Change(FileJournalChangeType.AttributeChange) };
            var read = new MemoryStream();
            await new ChangeAwareStream(handle, journal, new FileId(7), new Usn(40)).CopyToAsync(read);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, read.ToArray());
            Assert.Equal((new FileId(7), new Usn(40)), journal.Asked);

            journal.Changes = new[] { Change(FileJournalChangeType.Updated) };
            await Assert.ThrowsAsync<UsnMismatchPlatformException>(
                () => new ChangeAwareStream(handle, journal, new FileId(7), new Usn(40)).CopyToAsync(Stream.Null));
            // The handle stays its caller's: it is still open after the streams are gone.
            Assert.False(handle.IsClosed);
        }
        finally
        {
            File.Delete(path);
        }
    }

    private static JournalChange Change(FileJournalChangeType type) => new()
    {
        FileId = new FileId(7), Changes = type, RawReason = 0, Attributes = 0, ParentId = new FileId(1), Timestamp = DateTime.UtcNow,
    };

    /// <summary>The change journal as the tracer reads it: the entries since the USN asked for.</summary>
    private class JournalSinceUsn : IJournalEntriesTracer
    {
        public JournalChange[] Changes = Array.Empty<JournalChange>();
        public (FileId, Usn) Asked;

        public JournalChanges TraceChanges(FileId fileId, Usn usn)
        {
            Asked = (fileId, usn);
            return new JournalChanges { Changes = Changes, JournalStillExists = true, HasAllEntries = true };
        }

        public void ForgetChanges()
        {
        }
    }

    [Fact]
    public async Task JobRetryManager_PutsTheDequeuedJobsBackWhenTheScanFails()
    {
        var failures = new FailureJobPool(NullLogger<FailureJobPool>.Instance, DispatchProxy.Create<IJobsWriter, Recorder>());
        var job = new UploadJob { FileId = Guid.NewGuid(), LockerId = Guid.NewGuid(), Path = @"C:\Lockers\a.txt", Size = 1, ModTime = 0, IsFile = true, Failure = new IOException("disk") };
        failures.Enqueue(job);
        var scan = SysTrayTests.Recorder.For<IReconciliationService>([], new() { ["TriggerScan"] = Task.FromException(new System.Net.Http.HttpRequestException("offline")) });
        var manager = new JobRetryManager(failures, DispatchProxy.Create<IExceptionHandler<JobRetryManager>, Recorder>(), scan);

        await manager.Handle(new RetryFailedJobsMessage(), CancellationToken.None);
        Assert.Same(job, Assert.Single(failures.DequeueJobs()));
    }
}
