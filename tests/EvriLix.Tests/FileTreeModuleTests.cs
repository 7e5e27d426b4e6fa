using System;
using EvriLix.FileTreeModule;
using EvriLix.Shared.Data;
using Xunit;

namespace EvriLix.Tests;

public class FileTreeModuleTests
{
    [Fact]
    public void Mapper_KeysLockerRootByLockerIdAndRefusesFileWithoutCrypto()
    {
        var lockerId = Guid.NewGuid();
        LockerFile Item(string path, LockerItemType type) => new LockerFile
        {
            Id = Guid.NewGuid(), IsDeleted = false, ModTime = 1, Path = path, Size = 0, Type = type,
        };

        Assert.Equal(lockerId, Mapper.ToNode(Item("", LockerItemType.Directory), lockerId).Id);
        var dir = Item("Docs", LockerItemType.Directory);
        Assert.Equal(dir.Id, Mapper.ToNode(dir, lockerId).Id);
        Assert.Throws<ArgumentNullException>(() => Mapper.ToNode(Item("Docs/a.txt", LockerItemType.File), lockerId));
    }
}
