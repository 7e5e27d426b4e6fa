using System;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Authentication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Extensions;
using EvriLix.Core.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Settings;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using FeatureConfig;
using FeatureConfig.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

public class CoreTests
{
    [Fact]
    public void Result_CarriesSuccessOrErrorAndCode()
    {
        Assert.True(Result.Ok(5).Success);
        Assert.Equal(5, Result.Ok(5).Value);

        var failed = Result.Fail<int>("no", 7);
        Assert.False(failed.Success);
        Assert.Equal("no", failed.Error);
        Assert.Equal(7, failed.ErrorCode);
        Assert.Equal(-1, Result.Fail().ErrorCode);
        Assert.Equal(7, Result.Fail<string>(failed).ErrorCode);
        Assert.Equal(string.Empty, Result.Ok().Error);
    }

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
    public void Credentials_RefuseAnEmptyEmailOrPassword()
    {
        var password = new SecureString();
        password.AppendChar('x');
        Assert.Equal("a@b.c", new Credentials("a@b.c", password).Email);
        Assert.Throws<ArgumentException>(() => new Credentials("", password));
        Assert.Throws<ArgumentException>(() => new Credentials("a@b.c", new SecureString()));
        Assert.Throws<ArgumentNullException>(() => Guard.NotNull(null, "x"));
        Assert.True(Guard.IsValidEmail("a.b@c.de"));
        Assert.False(Guard.IsValidEmail("a@"));
    }

    [Fact]
    public void StringExtensions_ReadVersionsAndFileNames()
    {
        Assert.Equal(3, "3.0.0".ToVersionMajor());
        Assert.Equal(0, ((string)null).ToVersionMajor());
        Assert.True("Taxes 2024".IsValidFileNameSymbols());
        Assert.False("a:b?".IsValidFileNameSymbols());
        Assert.Equal("a_b_", "a:b?".ReplaceInvalidFileNameSymbols());
        Assert.True("ABC".EqualsIgnoringCase("abc"));
    }

    [Fact]
    public void LockerExtensions_ReadNamesAndKindFromThePath()
    {
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\Lockers\Taxes", DateTime.Now, 1, 3, default(AclEnum));
        Assert.Equal("Taxes.locker", locker.ContainerName());
        Assert.Equal("Taxes", locker.ContainerNameUnextended());
        Assert.Equal("Taxes", locker.NameUnextended());
        Assert.True(locker.IsCloudLocker());
        Assert.True(locker.HasNewestContainerVersion());
        Assert.False(new Locker(Guid.NewGuid(), LockerType.Local, @"C:\L", DateTime.Now, 1, 2, default(AclEnum)).HasNewestContainerVersion());
    }

    [Fact]
    public void ApplicationSettings_KnowTheProgramAndItsPartner()
    {
        var assembly = typeof(CoreTests).Assembly;
        ApplicationSettings.Initialize(assembly, "/opt/evrilix/EvriLix.exe", "/opt/evrilix", AppType.MainApp);
        Assert.Equal(assembly.GetName().Version, ApplicationSettings.AssemblyVersion);
        Assert.Equal(assembly.GetName().Version.ToString(3), ApplicationSettings.GetAppVersionForMonitoring());
        Assert.Equal(System.IO.Path.Combine("/opt/evrilix", "EvriLix.SysTray.exe"), ApplicationSettings.SysTrayAppPath);
        Assert.Contains(assembly.GetName(), AssemblyLocator.FindReferencedAssemblies(assembly, "EvriLix"), new NameComparer());
    }

    private sealed class NameComparer : System.Collections.Generic.IEqualityComparer<System.Reflection.AssemblyName>
    {
        public bool Equals(System.Reflection.AssemblyName a, System.Reflection.AssemblyName b) => a.FullName == b.FullName;
        public int GetHashCode(System.Reflection.AssemblyName a) => a.FullName.GetHashCode();
    }

    [Fact]
    public void Collections_CopyAndRemoveInPlace()
    {
        int[] items = { 1, 2, 3, 4 };
        int[] copy = items.Copy();
        copy[0] = 9;
        Assert.Equal(1, items[0]);
        System.Collections.Generic.IList<int> list = new System.Collections.ObjectModel.Collection<int> { 1, 2, 3, 4 };
        Assert.Equal(2, list.RemoveAll(i => i % 2 == 0));
        Assert.Equal(new[] { 1, 3 }, list);
        Assert.Equal(new[] { "2", "4" }, new[] { 2, 4 }.SelectToArray(i => i.ToString()));
    }
    private static SecureString Secure(string value)
    {
        var secure = new SecureString();
        foreach (var c in value) secure.AppendChar(c);
        return secure;
    }

    [Fact]
    public void PasswordValidation_RefusesAnEmptyPasswordOrAMismatchedConfirmation()
    {
        Assert.False(PasswordValidationHelper.IsPasswordEmpty(null).Success);
        Assert.False(PasswordValidationHelper.IsPasswordValid(new SecureString(), new SecureString()).Success);
        Assert.False(PasswordValidationHelper.IsPasswordValid(Secure("secret1"), null).Success);
        Assert.False(PasswordValidationHelper.IsPasswordValid(Secure("secret1"), Secure("secret2")).Success);
        Assert.True(PasswordValidationHelper.IsPasswordValid(Secure("secret1"), Secure("secret1")).Success);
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
