using System;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Authentication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Json;
using EvriLix.Core.Settings;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using FeatureConfig;
using FeatureConfig.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

public class CoreTests
{
    [Fact]
    public void Result_RefusesASuccessWithAnError()
    {
        Assert.Throws<ArgumentException>(() => new Result<int>(1, true, "error"));
    }

    [Fact]
    public void Response_TravelsAsJsonWithItsErrorCode()
    {
        var answer = JsonConvert.DeserializeObject<BooleanResponse>(new BooleanResponse(true).ToJson());
        Assert.True(answer.ResponseValue);
        Assert.Equal(ErrorCode.NoError, answer.ErrorCode);

        var failed = JsonConvert.DeserializeObject<LockerCreateResult>(
            new LockerCreateResult(ErrorCode.UnhandledException, "boom").ToJson());
        Assert.Equal(ErrorCode.UnhandledException, failed.ErrorCode);
        Assert.Equal("boom", failed.ErrorMessage);
    }

    [Fact]
    public void UrlSafeBase64Converter_WritesAndReadsBytes()
    {
        byte[] data = { 0xfb, 0xff, 0xfe, 0x01 };
        string json = JsonConvert.SerializeObject(data, new UrlSafeBase64Converter());
        Assert.Equal("\"-__-AQ==\"", json);
        Assert.Equal(data, JsonConvert.DeserializeObject<byte[]>(json, new UrlSafeBase64Converter()));
    }

    [Fact]
    public void Credentials_RefuseAnEmptyEmailOrPassword()
    {
        var password = new SecureString();
        password.AppendChar('x');
        Assert.Equal("a@b.c", new Credentials("a@b.c", password).Email);
        Assert.Throws<ArgumentException>(() => new Credentials("", password));
        Assert.Throws<ArgumentException>(() => new Credentials("a@b.c", new SecureString()));
    }

    [Fact]
    public void SettingsManagerWrapper_MovesTheLockersAndTheCloudLockerPathWithThem()
    {
        var settings = new EvriLix.Core.Settings.SettingsManagerWrapper();
        var original = settings.GetLockersLocation();
        var moved = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
        try
        {
            settings.SetLockersLocation(moved);
            settings.SetCloudLockerPathForUser(42);

            Assert.Equal(System.IO.Path.Combine(moved, "Lockers"), settings.GetLockersFolderPath());
            Assert.Equal(System.IO.Path.Combine(moved, "Lockers", "CloudLockers", "42"), EvriLix.Core.Settings.SettingsManager.CloudLockerPath);
            Assert.Equal(moved, EvriLix.Core.Settings.SettingsManager.LoadGlobalSettings().Value.LockersLocation);
        }
        finally
        {
            settings.SetLockersLocation(original);
        }
    }

    [Fact]
    public void GlobalSettings_KeepTheCloudShareAppsSettingsThroughASave()
    {
        SettingsManager.LoadGlobalSettings();
        var original = SettingsManager.GlobalSettings.DropboxRedirectUrl.Value;
        try
        {
            SettingsManager.GlobalSettings.DropboxRedirectUrl.Value = "http://localhost:53682/";
            SettingsManager.SaveGlobalSettings();

            Assert.Equal("http://localhost:53682/", SettingsManager.LoadGlobalSettings().Value.DropboxRedirectUrl.Value);
        }
        finally
        {
            SettingsManager.GlobalSettings.DropboxRedirectUrl.Value = original;
            SettingsManager.SaveGlobalSettings();
        }
    }

    private sealed class ConfigFileProvider(string configs) : IFileProvider
    {
        public Task<byte[]> GetAsync(string fileName, CancellationToken ct) =>
            Task.FromResult(Encoding.UTF8.GetBytes(fileName.EndsWith(".json") ? "{ \"Version\": 1, \"Configs\": [" + configs + "] }" : "1"));
    }

    private static async Task<IFeatureConfig> RemoteConfig(string configs)
    {
        var config = new FeatureConfigFactoryBuilder().WithFileProvider(new ConfigFileProvider(configs))
            .WithAppEnvironment("default", Version.Parse("1.0")).Build().Create("EvriLix_PROD");
        await config.Synchronize();
        return config;
    }

    [Fact]
    public async Task OnboardingTipsAreReadFromTheRemoteConfigAndAreNullWithoutThem()
    {
        var tips = JsonConvert.SerializeObject(JsonConvert.SerializeObject(new[]
        {
            new { Title = "Your lockers", ViewName = "FileExplorer|EmptyFileExplorer", ElementName = "lockersList", AppVersion = "2.0", PopupName = "yourLockers", Visibility = 2 }
        }));
        var withTips = new FirebaseConfigManager(await RemoteConfig("{ \"Feature\": \"ONBOARDING_ITEMS\", \"Type\": \"string\", \"Settings\": [ { \"Value\": " + tips + ", \"Weight\": 1 } ] }"));

        var tip = Assert.IsType<OnboardingSettingItem>(Assert.Single(withTips.OnboardingItems.Value));
        Assert.Equal("yourLockers", tip.PopupName);
        Assert.Equal("lockersList", tip.ElementName);
        Assert.Equal(OnboardingItemVisibilityEnum.Premium, tip.Visibility);
        Assert.Null(new FirebaseConfigManager(await RemoteConfig("")).OnboardingItems.Value);
    }

    [Fact]
    public void LockerContainerValidation_RefusesAPathThatIsNotFullyQualified()
    {
        Assert.Equal(PathValidationResult.InvalidPath, LockerContainerValidation.PathValidForOpening("lockers/a.locker"));
        Assert.Equal(PathValidationResult.InvalidPath, LockerContainerValidation.PathValidForLockerCreation(" "));
    }

    private sealed class KeyValues : EvriLix.Shared.Contracts.IKeyValueStorageService
    {
        public readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> Values = new();

        public Task<T> GetValue<T>(string key, CancellationToken cancellationToken = default) =>
            Task.FromResult(Values.TryGetValue(key, out var value) ? (T)(object)long.Parse(value) : default);

        public Task SetValue(string key, string value, CancellationToken cancellationToken = default) => UpdateValue(key, value, cancellationToken);

        public Task UpdateValue(string key, string value, CancellationToken cancellationToken = default)
        {
            Values[key] = value;
            return Task.CompletedTask;
        }
    }

    private sealed class SystemTimes : EvriLix.Shared.Contracts.Reactive.ITimeProvidersSource
    {
        public TimeProvider Default => TimeProvider.System;
        public TimeProvider Dispatcher => TimeProvider.System;
    }

    [Fact]
    public async Task NpsToast_DueAtUnlock_IsShownAndRescheduled_UnlessTheSurveyWasAnswered()
    {
        var config = await RemoteConfig("{ \"Feature\": \"NpsEnabled\", \"Type\": \"bool\", \"Settings\": [ { \"Value\": true, \"Weight\": 1 } ] }");
        var calls = new System.Collections.Generic.List<object>();
        var storage = new KeyValues();
        var past = DateTimeOffset.UtcNow.AddDays(-1).ToUnixTimeMilliseconds().ToString();
        storage.Values["nps_win_toast_timestamp"] = past;
        var manager = new EvriLix.Core.Services.NPS.NpsToastManager(
            SysTrayTests.Recorder.For<EvriLix.Shared.Contracts.IExceptionHandler<EvriLix.Core.Services.NPS.NpsToastManager>>(calls),
            storage, new SystemTimes(), SysTrayTests.Recorder.For<EvriLix.Shared.Contracts.IWindowsToastNotifier>(calls), config);

        await manager.Handle(new EvriLix.Shared.Data.UserKeyPairUnlockedMessage(), CancellationToken.None);
        for (var i = 0; i < 100 && storage.Values["nps_win_toast_timestamp"] == past; i++) await Task.Delay(50);

        Assert.Equal(new object[] { "ShowNpsToast" }, calls);
        Assert.True(long.Parse(storage.Values["nps_win_toast_timestamp"]) > DateTimeOffset.UtcNow.AddDays(4).ToUnixTimeMilliseconds());

        storage.Values["nps_win_toast_timestamp"] = past;
        storage.Values["nps_win_submit_timestamp"] = past;
        await manager.Handle(new EvriLix.Shared.Data.UserKeyPairUnlockedMessage(), CancellationToken.None);
        await Task.Delay(300);
        Assert.Single(calls);
        manager.Dispose();
    }
}
