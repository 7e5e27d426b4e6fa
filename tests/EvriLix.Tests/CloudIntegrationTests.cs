using System.IO;
using System.IO.Compression;
using System.Linq;
using EvriLix.CloudIntegration.Helpers;
using Xunit;

namespace EvriLix.Tests;

public class CloudIntegrationTests
{
    [Fact]
    public void CompressPath_ArchivesEveryFileUnderItsPathBelowTheFolder()
    {
        var root = Directory.CreateTempSubdirectory("evrilix-zip-").FullName;
        try
        {
            var locker = Directory.CreateDirectory(Path.Combine(root, "locker")).FullName;
            File.WriteAllText(Path.Combine(locker, "a.txt"), "top");
            Directory.CreateDirectory(Path.Combine(locker, "sub"));
            File.WriteAllText(Path.Combine(locker, "sub", "b.txt"), "inner");

            var archive = ZipHelper.CompressPath(locker, Path.Combine(root, "locker.zip"));

            using var zip = ZipFile.OpenRead(archive);
            var entries = zip.Entries.ToDictionary(e => e.FullName.Replace('\\', '/'));
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, entries.Keys.OrderBy(k => k));
            using var reader = new StreamReader(entries["sub/b.txt"].Open());
            Assert.Equal("inner", reader.ReadToEnd());
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
