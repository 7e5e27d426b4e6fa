using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Encryption;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using EvriLix.VaultManager;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 005: the vault manager's classes are internal, so they are reached through the Library assembly.
/// </summary>
public class VaultManagerTests
{
    private static readonly Assembly Library = typeof(ItemType).Assembly;

    private static Type VaultType(string name) => Library.GetType("EvriLix.VaultManager." + name, throwOnError: true)!;

    private static object ReadTree(string json) =>
        JsonSerializer.Deserialize(json, VaultType("Models.Values.DecryptedLockerFileTree"))!;

    private static object TreeProcessor(string name)
    {
        var loggerType = typeof(NullLogger<>).MakeGenericType(VaultType("TreeIconBlobProcessor"));
        var logger = loggerType.GetField("Instance")!.GetValue(null);
        return Activator.CreateInstance(VaultType(name), logger)!;
    }

    private static void Process(object processor, Guid lockerId, object tree)
    {
        try
        {
            processor.GetType().GetMethod("Process")!.Invoke(processor, new[] { lockerId, tree });
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException!;
        }
    }

    private static object File(object tree) =>
        ((System.Collections.IEnumerable)tree.GetType().GetProperty("Tree")!.GetValue(tree)!).Cast<object>().Single();

    private static object Prop(object o, string name) => o.GetType().GetProperty(name)!.GetValue(o)!;

    [Fact]
    public void TreeFileProcessor_RepairsModTimeAndConvertsLegacyUrlToTheSameObjectIdEachTime()
    {
        var lockerId = Guid.NewGuid();
        const string json = """{"tree":[{"id":"6f9619ff-8b86-d011-b42d-00cf4fc964ff","is_deleted":false,"mod_time":-5,"path":"/a.txt","size":3,"type":1,"url":"objects/abc"}],"version":"1"}""";
        var first = ReadTree(json);
        var second = ReadTree(json);

        Process(TreeProcessor("TreeFileProcessor"), lockerId, first);
        Process(TreeProcessor("TreeFileProcessor"), lockerId, second);

        var file = File(first);
        Assert.True((long)Prop(file, "ModTime") > 0);
        var url = (string)Prop(file, "Url");
        Assert.True(Guid.TryParse(url, out _));
        Assert.Equal(url, Prop(File(second), "Url"));
        // Another locker gives another object id for the same legacy path.
        var other = ReadTree(json);
        Process(TreeProcessor("TreeFileProcessor"), Guid.NewGuid(), other);
        Assert.NotEqual(url, Prop(File(other), "Url"));
    }

    [Fact]
    public void TreeProcessors_RejectMalformedUrls()
    {
        var files = ReadTree("""{"tree":[{"id":"6f9619ff-8b86-d011-b42d-00cf4fc964ff","is_deleted":false,"mod_time":5,"path":"/a","size":1,"type":1,"url":"http://x"}],"version":"1"}""");
        Assert.Throws<MalformedUrlException>(() => Process(TreeProcessor("TreeFileProcessor"), Guid.NewGuid(), files));

        var icons = ReadTree("""{"tree":[],"icons":{"iv":"AQ==","key":"AQ==","tag":"AQ==","url":"objects/x"},"version":"1"}""");
        Assert.Throws<MalformedUrlException>(() => Process(TreeProcessor("TreeIconBlobProcessor"), Guid.NewGuid(), icons));
    }

    [Fact]
    public void Mapper_RoundTripsAFileAndDropsTheCryptoFieldsOfADirectory()
    {
        var mapper = VaultType("Helpers.Mapper");
        var tree = ReadTree($$"""{"tree":[{"id":"{{Guid.NewGuid()}}","checksum":"c","is_deleted":false,"iv":"AQ==","key":"Ag==","mod_time":7,"path":"/f","size":9,"tag":"Aw==","type":1,"url":"{{Guid.NewGuid()}}"}],"version":"1"}""");
        var decrypted = File(tree);

        var lockerFile = (LockerFile)mapper.GetMethod("ToLockerFile")!.Invoke(null, new[] { decrypted })!;
        var back = mapper.GetMethods().Single(m => m.Name == "ToDecryptedLockerFile" && m.GetParameters()[0].ParameterType == typeof(LockerFile))
            .Invoke(null, new object[] { lockerFile })!;
        Assert.Equal(Prop(decrypted, "Url"), Prop(back, "Url"));
        Assert.Equal(new byte[] { 2 }, (byte[])Prop(back, "Key"));
        Assert.Equal(9L, Prop(back, "Size"));

        var dir = new LockerFile { Id = Guid.NewGuid(), IsDeleted = false, ModTime = 1, Path = "/d", Size = 5, Type = LockerItemType.Directory, Key = new byte[] { 1 } };
        var dirBack = mapper.GetMethods().Single(m => m.Name == "ToDecryptedLockerFile" && m.GetParameters()[0].ParameterType == typeof(LockerFile))
            .Invoke(null, new object[] { dir })!;
        Assert.Null(dirBack.GetType().GetProperty("Key")!.GetValue(dirBack));
        Assert.Equal(0L, Prop(dirBack, "Size"));
    }

    [Fact]
    public void ItemCreateService_SealsTheSecretKeySoTheSecretOpensWithTheSecretPrivateKey()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<EncryptionModule.V4>();
        var sodium = builder.Build().Resolve<ISodium>();
        var (userPublic, userPrivate) = sodium.GenerateUnsecuredKeyPair();
        var user = new UserKeyPair(new UserKeyPair(Guid.NewGuid(), userPublic, [], [], [], "dek", DateTimeOffset.Now, "1"),
            SecureValue.CreateAndDisposeSource(userPrivate));
        var keyPairManager = SysTrayTests.Recorder.For<IUserKeyPairManager>([], new() { ["IsKeyPairInitialized"] = true, ["get_KeyPair"] = user });
        var helper = Activator.CreateInstance(VaultType("ItemRequestHelper"), keyPairManager, sodium)!;
        var service = Activator.CreateInstance(VaultType("ItemCreateService"), sodium, helper, keyPairManager)!;
        using var itemKeyPair = sodium.GenerateKeyPair();
        using var secretKeyPair = sodium.GenerateKeyPair();

        var request = service.GetType().GetMethod("CreateVaultItem")!
            .Invoke(service, new object[] { Guid.NewGuid(), "content", ItemType.Item, null!, itemKeyPair, secretKeyPair })!;

        using var secretKey = sodium.SealCurvedDecrypt((byte[])Prop(request, "EncryptedSecretKey"), secretKeyPair.PrivateKey, secretKeyPair.PublicKey);
        using var secret = sodium.SecretDecrypt((byte[])Prop(request, "Secret"), secretKey);
        using var secretBytes = secret.GetSecureByteArray();
        Assert.Equal("\"{}\"", Encoding.UTF8.GetString(secretBytes.Buffer));
    }

    [Fact]
    public async Task LockersVersionValidator_RejectsACloudLockerDefinitionBelowVersion3()
    {
        object Fake(Type type, Dictionary<string, object> returns) =>
            typeof(SysTrayTests.Recorder).GetMethod("For")!.MakeGenericMethod(type).Invoke(null, new object[] { new List<object>(), returns })!;
        var definitionType = VaultType("DecryptedLockerDefinition");
        var definition = JsonSerializer.Deserialize($$"""{"name":"L","item_id":"{{Guid.NewGuid()}}","keys":{"container_encryption_secret_key":"AQ==","container_signing_secret_key":"AQ==","volume_key":"AQ=="},"config_version":"2.9.1","crypto_version":1,"shard_url":"https://shard","marked_for_deletion":false}""", definitionType)!;
        var item = new VaultItem
        {
            Id = Guid.NewGuid(), ParentId = null, ValueVersion = DateTimeOffset.Now, Version = "1", EditorSignature = [], Value = [], ValueSignature = [],
            Type = VaultItemType.LockerProperties, EncryptedPrivateKey = [], PublicKey = [], EncryptedValueKey = []
        };
        var validator = Activator.CreateInstance(VaultType("LockersVersionValidator"),
            Fake(typeof(IExceptionHandler<>).MakeGenericType(VaultType("LockersVersionValidator")), new()),
            Fake(typeof(IItemsRepository), new() { ["GetLockerItems"] = Task.FromResult(new[] { item }) }),
            Fake(VaultType("IValueDecryptor"), new() { ["GetFolderValue"] = typeof(Task).GetMethod("FromResult")!.MakeGenericMethod(definitionType).Invoke(null, new[] { definition })! }),
            Fake(typeof(IApplicationStateManager), new()))!;

        Assert.False(await (Task<bool>)validator.GetType().GetMethod("AreLockerVersionsValid")!.Invoke(validator, null)!);
    }
}
