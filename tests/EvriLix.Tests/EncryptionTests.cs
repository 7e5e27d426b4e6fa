using System;
using Autofac;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvriLix.Encryption;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using Xunit;

namespace EvriLix.Tests;

public class EncryptionTests
{
    private static ISodium NewSodium()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<EncryptionModule.V4>();
        return builder.Build().Resolve<ISodium>();
    }

    [Fact]
    public async Task AesStream_GivesTheSameCiphertextAndTagAsAesGcm_AndItsDecryptorRefusesAWrongTag()
    {
        var key = RandomNumberGenerator.GetBytes(32);
        var iv = RandomNumberGenerator.GetBytes(12);
        var plain = RandomNumberGenerator.GetBytes(70_000);

        var expected = new byte[plain.Length];
        var expectedTag = new byte[16];
        using (var gcm = new AesGcm(key, 16))
        {
            gcm.Encrypt(iv, plain, expected, expectedTag);
        }

        await using var encryptor = OpenSslAesStream.GetEncryptor(new MemoryStream(plain), CryptoStreamMode.Read, key, iv);
        var ciphertext = new MemoryStream();
        await encryptor.CopyToAsync(ciphertext);
        Assert.Equal(expected, ciphertext.ToArray());
        Assert.Equal(expectedTag, encryptor.Tag);

        var wrongTag = (byte[])expectedTag.Clone();
        wrongTag[0] ^= 1;
        await using var decryptor = OpenSslAesStream.GetDecryptor(new MemoryStream(expected), CryptoStreamMode.Read, key, iv, wrongTag);
        await Assert.ThrowsAsync<AuthenticationTagMismatchException>(() => decryptor.CopyToAsync(Stream.Null));
    }

    [Fact]
    public void Sodium_SealsForAnIdentityKeyPair_EncryptsSecretsWithTheNonceAppended_AndSignsActions()
    {
        var sodium = NewSodium();
        using var keyPair = sodium.GenerateKeyPair();
        using var valueKey = sodium.GenerateKey();

        var sealedBox = sodium.SealCurvedEncrypt(Encoding.UTF8.GetBytes("item key"), keyPair.PublicKey);
        using var opened = sodium.SealCurvedDecrypt(sealedBox, keyPair.PrivateKey, keyPair.PublicKey);
        using (var openedBytes = opened.GetSecureByteArray())
        {
            Assert.Equal("item key", Encoding.UTF8.GetString(openedBytes.Buffer));
        }

        var (ciphertext, nonce) = sodium.SecretEncrypt(Encoding.UTF8.GetBytes("{\"a\":1}"), valueKey);
        using var decrypted = sodium.SecretDecrypt([.. ciphertext, .. nonce], valueKey);
        using (var decryptedBytes = decrypted.GetSecureByteArray())
        {
            Assert.Equal("{\"a\":1}", Encoding.UTF8.GetString(decryptedBytes.Buffer));
        }

        var id = Guid.NewGuid();
        var time = DateTimeOffset.FromUnixTimeSeconds(1_700_000_000);
        var signature = sodium.GetActionSignature(keyPair.PrivateKey, "item-delete", time, id);
        Assert.True(global::Sodium.PublicKeyAuth.VerifyDetached(signature, Encoding.UTF8.GetBytes($"1700000000item-delete{id}"), keyPair.PublicKey));
        Assert.Equal(keyPair.PublicKey, sodium.DeriveEd25519PublicKey(keyPair.PrivateKey));
    }

    [Fact]
    public void ContentHashingStream_HashesWhatIsCopiedIntoIt_WithTheNodesHashType()
    {
        var data = RandomNumberGenerator.GetBytes(100_000);

        using var sha1 = new ContentHashingStream(HashType.Sha1);
        new MemoryStream(data).CopyTo(sha1, 4096);
        Assert.Equal(SHA1.HashData(data), sha1.GetHashAndReset());

        using var blake = new ContentHashingStream(HashType.Blake2b256);
        new MemoryStream(data).CopyTo(blake, 4096);
        Assert.Equal(global::Sodium.GenericHash.Hash(data, (byte[])null, 32), blake.GetHashAndReset());
        blake.Write(data, 0, 10);
        Assert.Equal(global::Sodium.GenericHash.Hash(data[..10], (byte[])null, 32), blake.GetHashAndReset());
    }
}
