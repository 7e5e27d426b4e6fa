using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Lockers;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.FileSystem.Mounter.Arbiter;
using EvriLix.FileSystem.Mounter.Enums;
using EvriLix.FileSystem.Mounter.Helpers;
using EvriLix.FileSystem.Mounter.Helpers.Crypto;
using EvriLix.FileSystem.Mounter.Services;
using EvriLix.FileSystem.Shared.Services.FileRenameService;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Interfaces;
using MediatR;
using Xunit;

namespace EvriLix.Tests;

public class FileSystemMounterTests
{
    private static readonly byte[] VolumeKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
    private static readonly byte[] Iv = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();

    [Fact]
    public void FileNameCipher_EncryptedNameDecryptsBack()
    {
        using var cipher = new FileNameCipher(VolumeKey);

        var encrypted = cipher.EncryptFileName(new PaddedString("report 2024 (final).docx"), Iv);

        Assert.True(FileNameCipher.IsBase64UrlString(encrypted));
        Assert.DoesNotContain("report", encrypted);
        Assert.Equal("report 2024 (final).docx", cipher.DecryptFileName(encrypted, Iv).Name);
    }

    [Fact]
    public void FileNameCipher_NameDependsOnTheDirectoryIv_AndStrayNamesDecryptToNull()
    {
        using var cipher = new FileNameCipher(VolumeKey);
        var otherIv = Iv.Reverse().ToArray();

        var encrypted = cipher.EncryptFileName(new PaddedString("a.txt"), Iv);

        Assert.NotEqual(encrypted, cipher.EncryptFileName(new PaddedString("a.txt"), otherIv));
        // A plain file that lies in the vault folder is no encrypted name: no exception, just null.
        Assert.Null(cipher.DecryptFileName("desktop.ini", Iv));
        Assert.NotEqual("a.txt", cipher.DecryptFileName(encrypted, otherIv)?.Name);
    }

    [Fact]
    public void Arbiter_ReportsANewFileUnderTheMountPoint_AndItsCloseOnlyOnceWrittenTo()
    {
        var arbiter = new EvriLixFSArbiter();
        var events = new List<string>();
        arbiter.FileCreate += (_, e) => events.Add("create " + e.FileName);
        arbiter.FileClose += (_, e) => events.Add("close " + e.FileName);
        var written = new CryptFSDokanFileInfoProxy { FileHandle = 7, MountPoint = "M:" };
        var onlyRead = new CryptFSDokanFileInfoProxy { FileHandle = 8, MountPoint = "M:" };
        uint status = 0, count = 0;

        arbiter.PostCreateFile(written, 0, "/a.txt", false, 0x2, 0, 0x1, (uint)WinNtCreateDisposition.CREATE_NEW, 0);
        arbiter.PostCreateFile(onlyRead, 0, "/b.txt", true, 0x1, 0, 0x1, (uint)WinNtCreateDisposition.OPEN_EXISTING, 0);
        arbiter.PreWriteFile(written, ref status, "/a.txt", 0, 10, ref count, 0);
        arbiter.PreCloseFile(onlyRead, "/b.txt");
        arbiter.PreCloseFile(written, "/a.txt");
        arbiter.PreCloseFile(written, "/a.txt");

        Assert.Equal(new[] { "create " + Path.Combine("M:", "a.txt"), "close " + Path.Combine("M:", "a.txt") }, events);
    }

    [Fact]
    public void MountInfo_APathFindsItsOwnLocker_WhenAnotherLockersFolderNameIsItsPrefix()
    {
        ILockerContainer Mounted(string decryptedPath) => SysTrayTests.Recorder.For<ILockerContainer>(new List<object>(),
            new() { ["get_DecryptedPath"] = decryptedPath, ["get_Path"] = decryptedPath + ".locker" });
        var manager = new LockerMountInfoManager(SysTrayTests.Recorder.For<ITrayLockerManager>(new List<object>()),
            SysTrayTests.Recorder.For<IMediator>(new List<object>()), SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()));
        var docs = Mounted(@"C:\Volumes\Docs");
        var docs2 = Mounted(@"C:\Volumes\Docs 2");
        manager.MarkLockerMounted(docs);
        manager.MarkLockerMounted(docs2);

        Assert.Same(docs2, manager.GetLockerContainerForDestinationPath(@"C:\Volumes\Docs 2\report.txt"));
        Assert.Same(docs, manager.GetLockerContainerForDestinationPath(@"C:\Volumes\Docs\report.txt"));
    }

    [Fact]
    public async Task RenameHelper_AFolderMoveThatThrows_LeavesTheLockerUnderItsOldPathAndNotRenaming()
    {
        var locker = new ManagedLocker(Guid.NewGuid(), Guid.NewGuid(), LockerType.Local, @"C:\Lockers\Docs.locker", DateTime.Now, 1, 3, null, AclEnum.Owner);
        var renameService = SysTrayTests.Recorder.For<IFileRenameService>(new List<object>(),
            new() { ["RenameFolder"] = Task.FromException<FileStructureResult>(new IOException("The folder is in use.")) });

        var result = await new LockerRenameHelper(renameService).TryRenameLocker(locker, "Papers");

        Assert.Equal(LockerRenameResult.Error, result);
        Assert.Equal((false, @"C:\Lockers\Docs.locker"), (locker.IsRenaming, locker.Path));
    }

    [Fact]
    public async Task RenameHelper_ARenamedLockerKeepsAParentFolderOfTheSameName()
    {
        var locker = new ManagedLocker(Guid.NewGuid(), Guid.NewGuid(), LockerType.Local, @"C:\Archive\Docs.locker\Docs.locker", DateTime.Now, 1, 3, null, AclEnum.Owner);
        var renameService = SysTrayTests.Recorder.For<IFileRenameService>(new List<object>(),
            new() { ["RenameFolder"] = Task.FromResult(FileStructureResult.Ok(null)) });

        Assert.Equal(LockerRenameResult.Success, await new LockerRenameHelper(renameService).TryRenameLocker(locker, "Papers"));
        Assert.Equal(@"C:\Archive\Docs.locker\Papers.locker", locker.Path);
    }
}
