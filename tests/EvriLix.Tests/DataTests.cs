using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Helpers;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Tray.Models;
using Melranex.SecureData;
using Xunit;

namespace EvriLix.Tests;

public class DataTests
{
    private static string Description(Enum value) =>
        value.GetType().GetField(value.ToString())!.GetCustomAttribute<DescriptionAttribute>()!.Description;

    [Fact]
    public void ErrorCodesShowTheirLocalizedText()
    {
        Assert.Equal(Strings.OAuthAttemptNotFound, Description(LoginErrorEnum.FailedAttempt));
        Assert.Equal(Strings.BlacklistedError, Description(ErrorCodesEnum.ERR_FILE_IS_BLACKLISTED));
        Assert.False(string.IsNullOrWhiteSpace(Strings.BlacklistedError));
        Assert.False(string.IsNullOrWhiteSpace(Errors.IpcExceptionMessage));
    }

    [Fact]
    public void FormattedStringsTakeTheirValues()
    {
        Assert.Contains("3", string.Format(Strings.XItemsSelected, 3));
        Assert.Contains("Work", string.Format(Strings.DeleteLockerHeader, "Work"));
    }

    [Theory]
    [InlineData("Work", "Work.locker")]
    [InlineData("Work.locker", "Work.locker")]
    [InlineData(@"C:\Lockers\Work\", @"C:\Lockers\Work.locker")]
    [InlineData("", "")]
    public void LockerFoldersCarryTheExtension(string path, string extended)
    {
        Assert.Equal(extended, LockerContainerPath.Extended(path));
    }

    [Fact]
    public void LockerNamesAreShownWithoutTheExtension()
    {
        Assert.Equal("Work", LockerContainerPath.Unextended("Work.LOCKER"));
        Assert.Equal("Notes", LockerContainerPath.Unextended("Notes"));
        Assert.Equal("Work", LockerContainerPath.GetUnextendedName(@"C:\Lockers\Work.locker"));
        Assert.Equal("Work", LockerContainerPath.GetUnextendedName("/home/u/Lockers/Work.locker/"));
        Assert.False(LockerContainerPath.HasExtension(null));
    }

    [Fact]
    public void TheTrayHandsOnALockerWithItsSyncState()
    {
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\Lockers\Work", DateTime.UtcNow, 7, 3, AclEnum.Owner, isShared: true)
        {
            SyncStatus = LockerStatus.Syncing,
            SyncProgress = 42,
            SyncErrorFiles = new List<SimplifiedNLCloudFile> { new() { Path = "a.txt" } },
            ErrorCode = SyncErrorCode.tooLarge
        };

        var sent = new LockerWithErrors(locker);

        Assert.Equal(@"C:\Lockers\Work.locker", sent.Path);
        Assert.Equal((locker.LockerId, LockerType.Cloud, 7, 3, AclEnum.Owner, true), (sent.LockerId, sent.Type, sent.UserId, sent.CloudCryptoVersion, sent.Permission, sent.IsShared));
        Assert.Equal((LockerStatus.Syncing, 42d, SyncErrorCode.tooLarge), (sent.SyncStatus, sent.SyncProgress, sent.ErrorCode));
        Assert.Same(locker.SyncErrorFiles, sent.SyncErrorFiles);
    }

    [Fact]
    public void OnlyAnAcceptedInviteKeepsTheOrganization()
    {
        var organization = new OrganizationInfo("Acme", Guid.NewGuid());

        Assert.Same(organization, new OrganizationInviteDecision(InviteDecision.Accepted, organization).AcceptedOrganizationInfo);
        Assert.Null(new OrganizationInviteDecision(InviteDecision.Declined, organization).AcceptedOrganizationInfo);
    }

    [Fact]
    public void EncryptedDataTravelsAsNonceThenCiphertext()
    {
        var nonce = new byte[24];
        nonce[0] = 9;
        var sealedData = new EncryptedData(nonce, new byte[] { 1, 2, 3 });

        var read = new EncryptedData(sealedData.GetBytes());

        Assert.Equal(nonce, read.Nonce);
        Assert.Equal(new byte[] { 1, 2, 3 }, read.Data);
        Assert.Throws<ArgumentException>(() => new EncryptedData(new byte[10]));
    }

    [Fact]
    public void AnUnlockedKeyChainHoldsItsSecretOnceAndLocksWithoutIt()
    {
        var stored = new UserKeyChain(Guid.NewGuid(), Guid.NewGuid(), new byte[] { 5 }, null, null, new byte[] { 6 }, "XChaCha20-Poly1305-IETF", true, DateTime.UtcNow, "1");
        using var secret = SecureValue.Create(new byte[] { 7, 8 });
        var unlocked = new UnlockedKeyChain(stored, secret);

        Assert.False(unlocked.SetSecret(SecureValue.Create(new byte[] { 1 })));
        using (var bytes = unlocked.GetSecretBytes())
            Assert.Equal(new byte[] { 7, 8 }, bytes.Buffer);

        var locked = unlocked.LockKeyChain();
        Assert.IsNotType<UnlockedKeyChain>(locked);
        Assert.Equal((stored.IdentityId, stored.Guid, stored.Version), (locked.IdentityId, locked.Guid, locked.Version));

        unlocked.Clear();
        Assert.False(unlocked.IsSecretSet());
        Assert.True(unlocked.SetSecret(secret));
    }

    [Fact]
    public void AShareNotificationMatchesTheSameShareWithinASecond()
    {
        var itemId = Guid.NewGuid();
        var at = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        var existing = new NotificationItem { ItemId = itemId, Email = "a@b.c", UpdatedAt = at };

        Assert.True(NotificationItemHelper.ItemsMatch(existing, new NotificationItem { ItemId = itemId, Email = "a@b.c", UpdatedAt = at.AddMilliseconds(900).ToLocalTime() }));
        Assert.False(NotificationItemHelper.ItemsMatch(existing, new NotificationItem { ItemId = itemId, Email = "a@b.c", UpdatedAt = at.AddSeconds(1) }));
        Assert.False(NotificationItemHelper.ItemsMatch(existing, new NotificationItem { ItemId = itemId, Email = "x@b.c", UpdatedAt = at }));
    }

    [Fact]
    public void ARecentLockerTakesANewerCopyAndReportsTheMove()
    {
        var id = Guid.NewGuid();
        var recent = new Recent(id, Guid.Empty, @"C:\Lockers\Work", DateTime.UtcNow, string.Empty, 7, 3, string.Empty, AclEnum.Owner);
        (string OldPath, string NewPath)? moved = null;
        var statusChanges = 0;
        recent.PathChanged += (_, paths) => moved = paths;
        recent.StatusChanged += (_, _) => statusChanges++;

        recent.Update(new Recent(id, Guid.Empty, @"C:\Lockers\Notes", DateTime.UtcNow, "Notes", 7, 3, string.Empty, AclEnum.Viewer));

        Assert.Equal((@"C:\Lockers\Work.locker", @"C:\Lockers\Notes.locker"), moved);
        Assert.Equal(1, statusChanges);
        Assert.Equal(AclEnum.Viewer, recent.Permission);

        recent.SyncProgress = 40.5;
        Assert.Equal(LockerStatusEnum.Syncing, recent.SyncStatus);
    }
}
