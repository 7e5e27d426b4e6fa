using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Interfaces;
using MediatR;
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
}
