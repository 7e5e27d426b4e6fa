/*
 * Creates and restores locker folders. Each locker folder holds an encrypted subfolder, a config,
 * a copied locker.ico, a desktop.ini that gives the folder its icon, and an internet shortcut
 * file. Create needs an internet connection: it builds the encrypted folder first and then adds
 * the config and shell files, and on failure it removes the encrypted folder only if that folder
 * is still empty. Restore takes container keys, either fetched by GUID or passed in directly, then
 * picks or reuses the target path and rebuilds the same files. Errors come back as failed Result
 * values, not exceptions.
 */
using System;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using System.Threading.Tasks;
using EvriLix.Core.Settings;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Infrastructure.Configuration;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using EvriLix.SystemBase.WinApi;
using IO = EvriLix.SystemBase.IO;

namespace EvriLix.FileSystem.Shared.LockerCreation
{
	[AppScope(Scope.App)]
	public class LockerContainerCreator : ILockerContainerCreator
	{
		private readonly IConfigurationManager _lockerConfigurationManager;
		private readonly IConfigCreator _configCreator;
		private readonly IMelranexLogger _logger;
		private readonly IConnectivityClient _connectivityClient;
		private readonly IItemKeyService _itemKeyService;


		public LockerContainerCreator(
			IConfigurationManager lockerConfigurationManager,
			IConnectivityClient connectivityClient,
			IItemKeyService itemKeyService,
			IConfigCreator configCreator,
			IMelranexLogger logger)
		{
			_lockerConfigurationManager = lockerConfigurationManager;

			_connectivityClient = connectivityClient;
			_itemKeyService = itemKeyService;

			_configCreator = configCreator;
			_logger = logger;
		}

		public async Task<Result<LockerCreateResult>> Create(Folder destination)
		{
			var lockerPath = LockerContainerPath.Extended(destination.Path);
			var locker = new LockerContainer(lockerPath);

			try
			{
				// The check runs before anything is written, so an offline attempt leaves no
				// folder behind.
				if (!await _connectivityClient.IsInternetConnectionAvailable()) {
					throw new Exception("No internet access");
				}

				// The encrypted folder is created first, and its path is handed to the config
				// creator.
				IO.CreateDirectory(locker.EncryptedPath);
				await _configCreator.Create(lockerPath, locker.EncryptedPath);

				AddLockerIcon(lockerPath);

				await CreateDesktopIni(lockerPath);
				await CreateURL(lockerPath);

				return Result.Ok(new LockerCreateResult(locker.Path));
			}
			catch (System.IO.PathTooLongException E)
			{
				// Only an empty encrypted folder is removed, so content already written by a
				// failed step stays in place.
				if (IO.DirectoryExists(locker.EncryptedPath) && IO.DirectoryIsEmpty(locker.EncryptedPath)) {
					IO.DeleteDirectory(locker.EncryptedPath);
				}

				_logger.Error("Failed to create locker container, path is too long", E);

				// Paths under the cloud locker root report a name-too-long message; all other
				// paths report a path-too-long message.
				return lockerPath.StartsWith(SettingsManager.CloudLockerPath) ? 
					Result.Fail<LockerCreateResult>(Strings.NameTooLongError) : 
					Result.Fail<LockerCreateResult>(Strings.PathTooLongError);
			}
			catch (Exception e)
			{
				if (IO.DirectoryExists(locker.EncryptedPath) && IO.DirectoryIsEmpty(locker.EncryptedPath)) {
					IO.DeleteDirectory(locker.EncryptedPath);
				}

				_logger.Error("Failed to create locker container", e);

				return Result.Fail<LockerCreateResult>(e.Message);
			}
		}

		/// <summary>
		/// Restore locker by file key GUID.
		/// </summary>
		/// <param name="locker"></param>
		/// <param name="itemGuid">Item GUID from file key.</param>
		/// <param name="overwrite"></param>
		/// <returns></returns>
		public async Task<Result<LockerCreateResult>> Restore(Locker locker, Guid itemGuid, bool overwrite = false)
		{
			Result<ItemContainerKeys> itemContainerKeysResult = await _itemKeyService.GetItem<ItemContainerKeys>(itemGuid);

			// A failed key lookup is wrapped in the same failed-creation message that the other
			// overload uses for exceptions.
			if (!itemContainerKeysResult.Success) {
				return Result.Fail<LockerCreateResult>(
					string.Format(
						Strings.FailedCreateLocker,
						itemContainerKeysResult.Error)
				);
			}

			return await Restore(locker, itemContainerKeysResult.Value, overwrite);
		}
		
		public async Task<Result<LockerCreateResult>> Restore(Locker locker, ItemContainerKeys item, bool overwrite = false)
		{
			try
			{
				var path = LockerContainerPath.Extended(locker.Path);

				// Without overwrite, an existing folder is returned as it is, and no files or
				// config are touched.
				if (!overwrite && IO.DirectoryExists(path))
				{
					var lockerContainer = new LockerContainer(path);
					return Result.Ok(new LockerCreateResult(lockerContainer.Path));
				}

				// This is reached only when the folder does not exist yet, because the existing
				// case has already returned above.
				if (!overwrite)
				{
					path = FileSystemManagerHelper.ResolveFolderUniquePath(path, null, false);
				}

				// The locker's path is updated before its configuration is restored, so the
				// configuration manager receives the final path.
				locker.Path = path;
				var restoredContainer = new LockerContainer(path);
				IO.CreateDirectory(restoredContainer.EncryptedPath);
				var directoryInfo = locker.Type == LockerType.Cloud ? new System.IO.DirectoryInfo(restoredContainer.Path).Parent : null;
				if (directoryInfo != null)
				{
					// Hides the parent of a cloud locker, the folder named after its id; a local
					// locker's parent is the user's own folder and stays as it is.
					directoryInfo.Attributes |= System.IO.FileAttributes.Hidden;
				}
				_lockerConfigurationManager.Restore(locker, item);

				AddLockerIcon(path);

				// Missing system files are filled in without risking the restore, because
				// ReCreateLockerSystemFiles swallows its own errors.
				await ReCreateLockerSystemFiles(path);
				
				return Result.Ok(new LockerCreateResult(restoredContainer.Path));
			}
			catch (Exception ex)
			{
				return Result.Fail<LockerCreateResult>(
					string.Format(
						Strings.FailedCreateLocker,
						ex.Message)
				);
			}
		}

		/// <summary>
		/// Repairs the icon, desktop.ini and shortcut, skipping each one that already exists, and
		/// swallows every exception, so callers never see a failure from here.
		/// </summary>
		public static async Task ReCreateLockerSystemFiles(string path)
		{
			try
			{
				CopyIcon(path);

				if (!DesktopIniExists(path))
				{
					await CreateDesktopIni(path);
				}

				await CreateURL(path);
			}
			catch (Exception) { }
		}

		private static async Task CreateDesktopIni(string directory)
		{
			string file = IO.PathCombine(directory, "desktop.ini");
			
			using (var stream = IO.Create(file))
			using (var writer = new System.IO.StreamWriter(stream))
			{
				await writer.WriteLineAsync("[.ShellClassInfo]");
				await writer.WriteLineAsync("DirectoryClass=EvriLix");
				await writer.WriteLineAsync("InfoTip=Encrypted locker");
				await writer.WriteLineAsync("[ViewState]");
				await writer.WriteLineAsync("FolderType = Generic");
			}
			
			// After the ini is written, the folder icon is applied and the folder is marked
			// read-only, which Windows requires before Explorer honours a folder's desktop.ini.
			NativeMethods.SetLockerFolderIconWithForce(directory);
			
			IO.SetAttributes(directory, IO.GetAttributes(directory) | System.IO.FileAttributes.ReadOnly);
		}

		private static bool DesktopIniExists(string directory)
		{
			return IO.FileExists(IO.PathCombine(directory, "desktop.ini"));
		}

		private static async Task CreateURL(string directory)
		{
			string filePath = System.IO.Path.Combine(directory, "Get EvriLix.url");
			
			// Returning early for an existing file also avoids rewriting a shortcut that this
			// method has already marked read-only.
			if (IO.FileExists(filePath)) {
				return;
			}
			
			using (var stream = IO.Create(filePath))
			using (var writer = new System.IO.StreamWriter(stream))
			{
				await writer.WriteLineAsync("[InternetShortcut]");
				await writer.WriteLineAsync("URL=https://vendor.example/");
				// The shortcut's icon points to locker.ico by relative name, and CopyIcon places
				// that file in the same folder.
				await writer.WriteLineAsync("IconFile=locker.ico");
				await writer.WriteLineAsync("IconIndex=0");
			}
			
			IO.SetAttributes(filePath, System.IO.FileAttributes.ReadOnly);
		}

		/// <summary>
		/// Create and Restore go through this overridable method, while ReCreateLockerSystemFiles
		/// calls CopyIcon directly.
		/// </summary>
		public virtual void AddLockerIcon(string directory)
		{
			CopyIcon(directory);
		}

		private static void CopyIcon(string directory)
		{
			if (IO.FileExists(IO.PathCombine(directory, "locker.ico"))) {
				return;
			}

			// The source icon sits next to the application assembly, and an existing locker.ico in
			// the folder is never replaced.
			IO.CopyFile(IO.PathCombine(IO.GetDirectoryName(ApplicationSettings.AssemblyPath), "locker.ico"), IO.PathCombine(directory, "locker.ico"));
		}
	}
}
