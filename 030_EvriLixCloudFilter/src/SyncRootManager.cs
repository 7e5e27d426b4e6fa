using System.Security.Principal;
using Microsoft.Extensions.Logging;
using Windows.Security.Cryptography;
using Windows.Storage;
using Windows.Storage.Provider;
using Windows.Win32;
using Windows.Win32.Storage.CloudFilters;
using EvriLix.CloudFilter.Services;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

/// <summary>
/// Registers the user's sync root with Windows and connects the callback table of
/// <see cref="CallbackAdapter"/> to it. The sync root id is "EvriLix!&lt;user SID&gt;!&lt;account id&gt;", so
/// each Windows user and account has its own root.
/// </summary>
internal class SyncRootManager : ISyncRootManager, Shared.Contracts.CloudFilter.ISyncRootManager
{
    private const string ProviderName = "EvriLix";
    private const string PackageName = "BrareVan.EvriLix";

    private readonly CallbackAdapter _callbackAdapter;
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ISyncRootIdentityProvider _identityProvider;
    private readonly ILogger<SyncRootManager> _logger;
    private readonly SemaphoreSlim _connectionLock = new(1, 1);

    private string? _userId;
    private string? _userEmail;
    private long _connectionKey;

    /// <summary>
    /// Holds the delegates that the connected table points at, so they are not collected while
    /// Windows can still call them.
    /// </summary>
    private CF_CALLBACK_REGISTRATION[]? _callbackTable;

    public SyncRootManager(
        CallbackAdapter callbackAdapter,
        ISyncRootPathProvider pathProvider,
        ISyncRootIdentityProvider identityProvider,
        ILogger<SyncRootManager> logger)
    {
        _callbackAdapter = callbackAdapter;
        _pathProvider = pathProvider;
        _identityProvider = identityProvider;
        _logger = logger;
    }

    public long ConnectionKey => Interlocked.Read(ref _connectionKey);

    public void SetUser(string userId, string userEmail)
    {
        _userId = userId;
        _userEmail = userEmail;
    }

    public string GetSyncRootId()
    {
        if (_userId == null)
        {
            throw new InvalidOperationException("User is not set, can't build the sync root id");
        }

        return $"{ProviderName}!{WindowsIdentity.GetCurrent().User}!{_userId}";
    }

    public bool IsRegistered() => GetRegisteredInfo() != null;

    /// <summary>
    /// A root whose registered folder is gone or is not the current sync root path is unregistered,
    /// so that the caller registers it again; true tells that this happened.
    /// </summary>
    public Task<bool> ValidateAndRepairSyncRoot()
    {
        var info = GetRegisteredInfo();
        if (info == null)
        {
            return Task.FromResult(false);
        }

        var rootPath = _pathProvider.GetRootPath().ToString();
        var registeredPath = info.Path?.Path;
        if (registeredPath != null
            && Directory.Exists(rootPath)
            && string.Equals(Path.GetFullPath(registeredPath), Path.GetFullPath(rootPath), StringComparison.OrdinalIgnoreCase))
        {
            return Task.FromResult(false);
        }

        _logger.LogWarning("The registered sync root does not match its folder. Unregistering it to register it again.");
        Unregister();
        return Task.FromResult(true);
    }

    public async Task Register()
    {
        var rootPath = _pathProvider.GetRootPath().ToString();
        Directory.CreateDirectory(rootPath);

        try
        {
            using UnmanagedStruct<SyncRootIdentity> identity = new(_identityProvider.GetIdentity(rootPath));

            var info = new StorageProviderSyncRootInfo
            {
                Id = GetSyncRootId(),
                Path = await StorageFolder.GetFolderFromPathAsync(rootPath),
                DisplayNameResource = $"{ProviderName} - {_userEmail}",
                IconResource = GetIconResource(),
                HydrationPolicy = StorageProviderHydrationPolicy.Full,
                HydrationPolicyModifier = StorageProviderHydrationPolicyModifier.ValidationRequired
                    | StorageProviderHydrationPolicyModifier.AutoDehydrationAllowed,
                PopulationPolicy = StorageProviderPopulationPolicy.AlwaysFull,
                InSyncPolicy = StorageProviderInSyncPolicy.PreserveInsyncForSyncEngine,
                HardlinkPolicy = StorageProviderHardlinkPolicy.None,
                Version = GetVersionToRegister().ToString(),
                Context = CryptographicBuffer.CreateFromByteArray(((Span<byte>)identity).ToArray()),
            };

            StorageProviderSyncRootManager.Register(info);
            _logger.LogInformation("Sync root registered with version {Version}", info.Version);
        }
        catch (Exception)
        {
            await SyncRootDiagnostics.DiagnoseFolderIssuesAsync(rootPath, _logger);
            throw;
        }
    }

    /// <summary>
    /// Registering an id that is already registered replaces its version and identity.
    /// </summary>
    public Task Update() => Register();

    public void Unregister()
    {
        StorageProviderSyncRootManager.Unregister(GetSyncRootId());
    }

    /// <summary>
    /// Removes every EvriLix sync root of this Windows user, whatever account it belongs to.
    /// </summary>
    public void UnregisterAll()
    {
        var prefix = $"{ProviderName}!{WindowsIdentity.GetCurrent().User}!";
        foreach (var root in StorageProviderSyncRootManager.GetCurrentSyncRoots().Where(root => root.Id.StartsWith(prefix, StringComparison.Ordinal)))
        {
            try
            {
                StorageProviderSyncRootManager.Unregister(root.Id);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to unregister the sync root {SyncRootId}", root.Id);
            }
        }
    }

    /// <summary>
    /// 0.0 when the root is not registered or its version can't be read.
    /// </summary>
    public Version GetSyncRootVersion()
    {
        return Version.TryParse(GetRegisteredInfo()?.Version, out var version) ? version : new Version(0, 0);
    }

    public async Task Connect()
    {
        await _connectionLock.WaitAsync();
        try
        {
            if (ConnectionKey != 0)
            {
                return;
            }

            var callbackTable = CreateCallbackTable();
            unsafe
            {
                PInvoke.CfConnectSyncRoot(
                    _pathProvider.GetRootPath().ToString(),
                    callbackTable,
                    null,
                    CF_CONNECT_FLAGS.CF_CONNECT_FLAG_REQUIRE_PROCESS_INFO | CF_CONNECT_FLAGS.CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH,
                    out var connectionKey).ThrowOnFailure();
                Interlocked.Exchange(ref _connectionKey, connectionKey.Value);
            }
            _callbackTable = callbackTable;
            _logger.LogInformation("Sync root connected");
        }
        finally
        {
            _connectionLock.Release();
        }
    }

    public async Task Disconnect()
    {
        await _connectionLock.WaitAsync();
        try
        {
            if (ConnectionKey == 0)
            {
                return;
            }

            PInvoke.CfDisconnectSyncRoot(new CF_CONNECTION_KEY(ConnectionKey)).ThrowOnFailure();
            Interlocked.Exchange(ref _connectionKey, 0);
            _callbackTable = null;
            _logger.LogInformation("Sync root disconnected");
        }
        finally
        {
            _connectionLock.Release();
        }
    }

    /// <summary>
    /// Reconnects only while the stale key is still the current one; false when another caller
    /// has already changed the connection.
    /// </summary>
    public async Task<bool> RecoverConnection(long staleConnectionKey)
    {
        if (ConnectionKey != staleConnectionKey)
        {
            return false;
        }

        await Disconnect();
        await Connect();
        return true;
    }

    /// <summary>
    /// Gives this process the package's application user model id, so that Windows ties the sync
    /// root's provider to the installed package.
    /// </summary>
    public void EnsurePackageAumid()
    {
        var aumid = AppIdHelper.TryResolvePackageAumid(PackageName, "EvriLix.App");
        if (aumid == null)
        {
            _logger.LogWarning("Package {PackageName} is not registered; the process keeps its own app id.", PackageName);
            return;
        }

        AppIdHelper.SetCurrentProcessAppId(aumid);
    }

    /// <summary>
    /// The V4 app registers the V4 layout version; V3 and the migration keep the V3 one until the
    /// V4 app updates the root.
    /// </summary>
    private static Version GetVersionToRegister() =>
        AppModeReader.GetAppMode() == AppRuntimeMode.V4
            ? CoreSettings.CurrentSyncRootVersionForV4
            : CoreSettings.CurrentSyncRootVersion;

    private StorageProviderSyncRootInfo? GetRegisteredInfo()
    {
        var id = GetSyncRootId();
        return StorageProviderSyncRootManager.GetCurrentSyncRoots().FirstOrDefault(root => root.Id == id);
    }

    /// <summary>
    /// The wrapper exe's icon when it is installed, else the entry assembly's.
    /// </summary>
    private static string GetIconResource()
    {
        var wrapperExePath = Path.Combine(AppPathHelper.WRAPPER_PATH, "EvriLix.exe");
        var iconSourcePath = File.Exists(wrapperExePath)
            ? wrapperExePath
            : Path.Combine(AppPathHelper.VERSION_PATH, "DalneRio.dll");
        return $"{iconSourcePath},0";
    }

    /// <summary>
    /// During the migration, renames and deletes are answered by the migration lock instead of
    /// reaching the sync engine.
    /// </summary>
    private unsafe CF_CALLBACK_REGISTRATION[] CreateCallbackTable()
    {
        var migration = AppModeReader.GetAppMode() == AppRuntimeMode.Migration;
        return
        [
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_FETCH_DATA, Callback = _callbackAdapter.FetchData },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_VALIDATE_DATA, Callback = _callbackAdapter.ValidateData },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_CANCEL_FETCH_DATA, Callback = _callbackAdapter.CancelFetchData },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE, Callback = _callbackAdapter.Dehydrate },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_FILE_OPEN_COMPLETION, Callback = _callbackAdapter.FileOpenCompletion },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_FILE_CLOSE_COMPLETION, Callback = _callbackAdapter.FileCloseCompletion },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE, Callback = migration ? _callbackAdapter.MigrationDelete : _callbackAdapter.Delete },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_DELETE_COMPLETION, Callback = _callbackAdapter.DeleteCompletion },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME, Callback = migration ? _callbackAdapter.MigrationRename : _callbackAdapter.Rename },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION, Callback = _callbackAdapter.RenameCompletion },
            new() { Type = CF_CALLBACK_TYPE.CF_CALLBACK_TYPE_NONE },
        ];
    }
}
