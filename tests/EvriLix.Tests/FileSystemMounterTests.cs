using System;
using System.Linq;
using EvriLix.FileSystem.Mounter.Helpers.Crypto;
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
}
