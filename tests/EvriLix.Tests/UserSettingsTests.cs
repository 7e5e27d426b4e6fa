using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using UserSettingsLoaded = EvriLix.Core.Settings.Notifications.UserSettingsLoaded;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.UserSettings;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Services.Settings;
using MediatR;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

/// <summary>The user's settings as the tray keeps them (036's UserSettingsManagerBase under 059's UserSettingsManager).</summary>
public class UserSettingsTests
{
    private static UserSettingsManager NewTrayManager(List<object> calls) =>
        new(SysTrayTests.Recorder.For<IUserSettingsClientSyncService>(calls), null,
            SysTrayTests.Recorder.For<IMediator>(calls), SysTrayTests.Recorder.For<IMelranexLogger>(calls));

    /// <summary>The settings that the app saves reach the tray over the pipe, which holds them and has them saved, synced back and pushed to the vault.</summary>
    [Fact]
    public async Task UserSettings_SavedByTheApp_ReachTheTray()
    {
        var calls = new List<object>();
        var tray = NewTrayManager(calls);
        var lockerId = Guid.NewGuid();
        var fromApp = new UserSettings(7) { ShareStats = true, ViewMode = FileExplorerViewMode.List };
        fromApp.LockerSettings[lockerId] = new LockerSettings { OffloadNewFiles = true };
        fromApp.LocalLockers.Add(new Locker(lockerId, LockerType.Local, "/lockers/Taxes", DateTime.Now, 7, 3, default(AclEnum)));

        // The pipe carries the settings as JSON, as the tray's settings file does.
        await new UserSettingsTraySyncService(tray).UserSettingsUpdated(JsonConvert.DeserializeObject<UserSettings>(JsonConvert.SerializeObject(fromApp)));

        Assert.True(tray.AreSettingsLoaded());
        Assert.True(tray.GetShareStats());
        Assert.Equal(FileExplorerViewMode.List, tray.GetViewMode());
        Assert.True(tray.GetLockerSettings(lockerId).OffloadNewFiles);
        Assert.Equal(lockerId, Assert.Single(tray.GetLocalLockers()).LockerId);
        Assert.IsType<UserSettingsUpdated>(Assert.Single(calls));
    }

    /// <summary>Before a user's settings are loaded (user 0) the defaults are read, and a locker without settings of its own gets the defaults too.</summary>
    [Fact]
    public async Task UserSettings_NoUser_ReadTheDefaults()
    {
        var calls = new List<object>();
        var tray = NewTrayManager(calls);

        await tray.LoadUserSettings(0);

        Assert.False(tray.AreSettingsLoaded());
        Assert.Equal(Constants.AutoLockDefaultMinutes, tray.GetAutoLockTimeoutMinutes());
        Assert.Equal(Constants.COLUMNS_DEFAULT.Count, tray.GetColumnsCollection().Count());
        Assert.False(tray.GetLockerSettings(Guid.NewGuid()).OffloadNewFiles);
        Assert.IsType<UserSettingsLoaded>(Assert.Single(calls));
    }
}
