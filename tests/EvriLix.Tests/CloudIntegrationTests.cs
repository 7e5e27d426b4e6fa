using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using EvriLix.CloudIntegration.Enums;
using EvriLix.CloudIntegration.Extensions;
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

    [Fact]
    public void CompressPath_ArchivesASingleFileUnderItsOwnName()
    {
        var root = Directory.CreateTempSubdirectory("evrilix-zip-").FullName;
        try
        {
            var file = Path.Combine(root, "locker.evx");
            File.WriteAllText(file, "content");

            using var zip = ZipFile.OpenRead(ZipHelper.CompressPath(file, Path.Combine(root, "locker.zip")));

            using var reader = new StreamReader(Assert.Single(zip.Entries, e => e.FullName == "locker.evx").Open());
            Assert.Equal("content", reader.ReadToEnd());
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public async System.Threading.Tasks.Task Dropbox_knows_its_sign_in_redirect_and_takes_no_empty_token()
    {
        var dropbox = IntegrationsEnum.Dropbox.GetIntegration();
        var back = new Uri("evrilixauth://dropbox/?state=s1&code=c1");

        Assert.True(dropbox.IsRedirectUri(back));
        Assert.False(dropbox.IsRedirectUri(new Uri("https://www.dropbox.com/?code=c1")));
        Assert.Equal(new Dictionary<string, string> { ["state"] = "s1", ["code"] = "c1" }, dropbox.ParseRedirectUri(back));
        Assert.False(await dropbox.IsTokenValid(""));
        Assert.False(await IntegrationsEnum.GoogleDrive.GetIntegration().IsTokenValid(""));
    }

    [Fact]
    public void Google_Drive_knows_its_sign_in_redirect_from_other_links()
    {
        var drive = IntegrationsEnum.GoogleDrive.GetIntegration();

        Assert.True(drive.IsRedirectUri(new Uri("evrilixauth://gdrive/?state=s1&code=c1")));
        Assert.False(drive.IsRedirectUri(new Uri("evrilixauth://dropbox/?state=s1&code=c1")));
    }
}
