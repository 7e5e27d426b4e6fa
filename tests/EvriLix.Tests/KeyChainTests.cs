using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Data.Tray.Contracts.Chain;
using EvriLix.Data.Tray.Contracts.Grpc;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Keys;
using EvriLix.Logging.Interfaces;
using MediatR;
using Melranex.Authentication.Services.AuthChainHandlers;
using Melranex.Authentication.Services.AuthCoR;
using Melranex.Authentication.Services.Cryptography;
using Melranex.Authentication.Services.KeyChain;
using Melranex.SecureData;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// The tray's key chain (035 Melranex.Authentication): built as KeyChainCreateService builds it, then locked and unlocked
/// through KeyChainLockService and KeyChainManager.
/// </summary>
public class KeyChainTests
{
    private readonly List<object> _published = new();
    private readonly User _user = new() { Uuid = Guid.NewGuid(), Email = "a@b.c", Salt = MySodium.GetRandomBytes(16) };
    private readonly IdentityCryptographyService _crypto = new();
    private readonly KeyChainManager _manager = new();
    private readonly KeyChainLockService _lock;

    public KeyChainTests()
    {
        var currentUser = new CurrentUser(SysTrayTests.Recorder.For<IUserSettingsManager>(new List<object>()));
        currentUser.SetUser(_user);
        _lock = new KeyChainLockService(_crypto, SysTrayTests.Recorder.For<IUserSettingsManager>(new List<object>()), _manager,
            currentUser, SysTrayTests.Recorder.For<IMediator>(_published), SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()));
    }

    private static SecureValue Secret(string text) => SecureValue.Create(Encoding.UTF8.GetBytes(text));

    /// <summary>What KeyChainCreateService.MakeNewUserKeyChain does once the master password is set; then the app signs out and the key chain is loaded back locked.</summary>
    private void CreateAndLock(string password, string recoveryKey)
    {
        Assert.True(_lock.SetPassword(Secret(password)));
        using var pair = _crypto.GenerateIdentityKeyPair();
        var created = new UnlockedKeyChain(_user.Uuid, pair.PublicKey.Copy(), _crypto.EncryptKey(pair.PrivateKey, _lock.GetExtendedPassword()),
            _crypto.EncryptKeyWithPassword(pair.PrivateKey, Secret(recoveryKey), _user.Salt), pair.PrivateKey.Copy(), "1.2.0", _user.Salt);
        _lock.SetUnlockedKeyChain(created);
        Assert.True(_manager.IsKeyChainSecretSet());

        _manager.ClearKeyChain();
        Assert.True(_lock.SetKeyChainAndUnlock(new UserKeyChain(created.IdentityId, created.Guid, created.PublicKey, created.EncryptedPrivateKey,
            created.EncryptedRecoveryKey, created.Salt, created.DekInfo, true, created.UpdatedAt, created.Version)));
        _published.Clear();
    }

    [Fact]
    public void KeyChain_CreatedWithAMasterPassword_UnlocksWithIt_AndRefusesAWrongOne()
    {
        CreateAndLock("master password", "ABCDEFGHIJKLMNOPQRSTUVWXY");
        Assert.True(_lock.NeedsPassword());

        Assert.False(_lock.SetPasswordAndValidate(Secret("wrong password")));
        Assert.False(_manager.IsKeyChainSecretSet());
        Assert.Empty(_published);

        Assert.True(_lock.SetPasswordAndValidate(Secret("master password")));
        Assert.True(_manager.IsKeyChainSecretSet());
        Assert.False(_lock.IsPasswordSet());
        Assert.IsType<MasterPasswordEntered>(_published.Single());
    }

    [Fact]
    public async Task KeyChainCreation_ThatTheServerRefused_SucceedsWhenTheRecoveryKeyIsSavedAgain()
    {
        var answers = new Dictionary<string, object> { ["Create"] = Task.FromResult(Result.Fail("offline")) };
        var service = new KeyChainCreateService(_crypto, SysTrayTests.Recorder.For<EvriLix.Core.Topics.AccountManagement.IAccountManagementEventsService>(new List<object>()),
            SysTrayTests.Recorder.For<EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState.IMooseAppCurrentStateContextSetter>(new List<object>(),
                new Dictionary<string, object> { ["SetAccountMigrationDoneValue"] = default(EvriLix.Analytics.Enums.AnalyticsAppResult) }),
            _manager, _lock, SysTrayTests.Recorder.For<ICurrentUser>(new List<object>(), new Dictionary<string, object> { ["get_User"] = _user }),
            SysTrayTests.Recorder.For<IUserKeyService>(new List<object>(), answers), SysTrayTests.Recorder.For<IMediator>(_published),
            SysTrayTests.Recorder.For<EvriLix.Data.Contracts.RecoveryKey.IRecoveryKeyGeneratorGrpcService>(new List<object>()));
        Assert.True(await service.CreateMasterPassword(Secret("master password")));

        Assert.False(await service.CreateKeyChain(Secret("ABCDEFGHIJKLMNOPQRSTUVWXY")));
        answers["Create"] = Task.FromResult(Result.Ok());

        Assert.True(await service.CreateKeyChain(Secret("ABCDEFGHIJKLMNOPQRSTUVWXY")));
        Assert.True(_manager.IsKeyChainSecretSet());
    }

    [Fact]
    public void RecoveryKey_IsValidOnlyWhenItOpensTheStoredRecoveryBlob_AndValidatingAPasswordLeavesTheKeyChainLocked()
    {
        CreateAndLock("master password", "ABCDEFGHIJKLMNOPQRSTUVWXY");

        Assert.True(_lock.IsRecoveryKeyValid(Secret("ABCDEFGHIJKLMNOPQRSTUVWXY")));
        Assert.False(_lock.IsRecoveryKeyValid(Secret("ABCDEFGHIJKLMNOPQRSTUVWXZ")));

        Assert.True(_lock.ValidateMasterPassword(Secret("master password"), _user, _manager.KeyChain));
        Assert.ThrowsAny<Exception>(() => _lock.ValidateMasterPassword(Secret("wrong password"), _user, _manager.KeyChain));
        Assert.False(_manager.IsKeyChainSecretSet());
    }

    [Fact]
    public void KeychainService_ValidatesTheMasterPasswordOfAStoredKeyChain()
    {
        using var pair = _crypto.GenerateIdentityKeyPair();
        var keyChain = new UserKeyChain(_user.Uuid, Guid.NewGuid(), pair.PublicKey.Copy(),
            _crypto.EncryptKeyWithPassword(pair.PrivateKey, Secret("master password"), _user.Salt), null, _user.Salt, "", true, DateTime.UtcNow, "1.2.0");
        var service = new Melranex.Authentication.Services.KeychainService();

        Assert.True(service.ValidateMasterPassword(Secret("master password"), _user, keyChain).Success);
        Assert.False(service.ValidateMasterPassword(Secret("wrong password"), _user, keyChain).Success);
    }

    /// <summary>Runs each request to the main app at once, as the tray does while the main app runs.</summary>
    private sealed class MainApp : IGrpcRequestTrayWrapper
    {
        public void RunInBackground(Func<Task> task, CancellationToken token = default) => task();
        public void RunInBackground<T1>(Func<T1, Task> task, T1 param1, CancellationToken token = default) => task(param1);
    }

    [Fact]
    public async Task SignInChain_StopsAtALockedKeyChainForTheMasterPassword_ShowsARequestedResetOnce_AndPassesOnceUnlocked()
    {
        CreateAndLock("master password", "ABCDEFGHIJKLMNOPQRSTUVWXY");
        var screens = new List<object>();
        var activator = SysTrayTests.Recorder.For<IAuthScreenActivatorGrpcService>(screens);
        var reset = new ResetMasterPasswordChainHandler(_manager, activator, new MainApp());
        var chain = new AuthChain(new IChainHandler[]
        {
            new KeyChainUnlockerChainHandler(_manager, activator, new MainApp()), reset,
            new KeyChainAccessorChainHandler(_manager, SysTrayTests.Recorder.For<IKeyChainRetrieveService>(screens))
        });

        Assert.False(chain.Execute());
        await reset.Handle(new ResetMasterPasswordRequestedMessage(), CancellationToken.None);
        Assert.False(chain.Execute());
        Assert.False(chain.Execute());
        Assert.Equal(new object[] { "ActivateEnterMasterPasswordScreen", "ActivateResetMasterPasswordScreen", "ActivateEnterMasterPasswordScreen" }, screens);

        Assert.True(_lock.SetPasswordAndValidate(Secret("master password")));
        Assert.True(chain.Execute());
    }

    [Fact]
    public async Task RetrieveKeyChain_WithoutOneStartsCreation_AndSetsAStoredOneBeforeAskingForTheMasterPassword()
    {
        var screens = new List<object>();
        var answers = new Dictionary<string, object> { ["GetActiveKeyChainId"] = Guid.Empty, ["Load"] = Task.FromResult(Result.Ok<UserKeyChain>(null)) };
        var service = new KeyChainRetrieveService(SysTrayTests.Recorder.For<IUserKeyService>(screens, answers), null,
            SysTrayTests.Recorder.For<IUserSettingsManager>(screens, answers), _lock, _manager, null,
            SysTrayTests.Recorder.For<IAuthScreenActivatorGrpcService>(screens), new MainApp(), SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()), null);

        await service.RetrieveKeyChainOrStartCreation();
        Assert.False(_manager.IsKeyChainSet());

        var stored = new UserKeyChain();
        answers["Load"] = Task.FromResult(Result.Ok(stored));
        await service.RetrieveKeyChainOrStartCreation();

        Assert.Same(stored, _manager.KeyChain);
        Assert.Equal(new object[] { "ActivateCreateMasterPasswordScreen", "ActivateEnterMasterPasswordScreen" }, screens);
    }

    [Fact]
    public async Task ParentKeyChain_OfATopLevelItemIsTheUsers_AndOfAnItemInAFolderIsTheFolderKeyOpenedWithTheUsers()
    {
        CreateAndLock("master password", "ABCDEFGHIJKLMNOPQRSTUVWXY");
        Assert.True(_lock.SetPasswordAndValidate(Secret("master password")));
        var folderPrivateKey = MySodium.GetRandomBytes(64);
        var folder = new VaultSharableItem
        {
            Id = Guid.NewGuid(), PublicKey = MySodium.GetRandomBytes(32),
            ActiveItemKey = new VaultSharableItemKey { EncryptedItemPrivateKey = MySodium.SealCurvedEncrypt(folderPrivateKey, _manager.KeyChain.PublicKey).Value }
        };
        var items = SysTrayTests.Recorder.For<IItemKeyService>(new List<object>(), new Dictionary<string, object> { ["GetVaultItem"] = Task.FromResult(folder) });
        var retriever = new KeyChainRetriever(null, items, _lock, _manager);

        Assert.Same(_manager.KeyChain, await retriever.RetrieveParentItemKeyChain(new VaultSharableItem { ActiveItemKey = new VaultSharableItemKey() }));

        var parent = await retriever.RetrieveParentItemKeyChain(new VaultSharableItem { ActiveItemKey = new VaultSharableItemKey { FolderId = folder.Id } });
        Assert.Equal(folder.PublicKey, parent.PublicKey);
        using var secret = parent.GetSecretBytes();
        Assert.Equal(folderPrivateKey, secret.Buffer);
    }

    [Fact]
    public async Task ANewItemInTheRootFolder_HasItsKeySealedToTheRootFolder_NotToTheUser()
    {
        CreateAndLock("master password", "ABCDEFGHIJKLMNOPQRSTUVWXY");
        Assert.True(_lock.SetPasswordAndValidate(Secret("master password")));
        var folderKeys = MySodium.GenerateSigningKeyPair();
        var sealedToUser = MySodium.SealCurvedEncrypt(folderKeys.PrivateKey, _manager.KeyChain.PublicKey).Value;
        var root = new VaultSharableItem
        {
            Id = Guid.NewGuid(), PublicKey = folderKeys.PublicKey, SecretPublicKey = folderKeys.PublicKey,
            ActiveItemKey = new VaultSharableItemKey { EncryptedItemPrivateKey = sealedToUser, EncryptedSecretPrivateKey = sealedToUser }
        };
        var items = SysTrayTests.Recorder.For<IItemKeyService>(new List<object>(), new Dictionary<string, object> { ["GetRootFolder"] = Task.FromResult(root), ["GetVaultItem"] = Task.FromResult(root) });
        var service = new ItemCreateService(new KeyChainRetriever(null, items, _lock, _manager), items, null, _lock, [], new EncryptedItemValueManager(), null);

        var item = await service.GenerateItem("value", Guid.Empty, EvriLix.Data.Enums.ItemType.SECRET);

        Assert.Equal(root.Id, item.NewItemKey.FolderId);
        Assert.True(MySodium.SealCurvedDecrypt(item.NewItemKey.EncryptedItemPrivateKey, folderKeys.PrivateKey, folderKeys.PublicKey).Success);
    }

    [Fact]
    public async Task ParentKeyChain_OfAnItemWhoseFolderCantBeFetchedIsNull_NotTheUsers()
    {
        CreateAndLock("master password", "ABCDEFGHIJKLMNOPQRSTUVWXY");
        Assert.True(_lock.SetPasswordAndValidate(Secret("master password")));
        var items = SysTrayTests.Recorder.For<IItemKeyService>(new List<object>(), new Dictionary<string, object> { ["GetVaultItem"] = Task.FromResult<VaultSharableItem>(null) });
        var retriever = new KeyChainRetriever(null, items, _lock, _manager);

        Assert.Null(await retriever.RetrieveParentItemKeyChain(new VaultSharableItem { ActiveItemKey = new VaultSharableItemKey { FolderId = Guid.NewGuid() } }));
    }
}
