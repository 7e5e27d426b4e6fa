/*
 * Builds and restores locker folders on disk. It creates the encrypted subdirectory, has the
 * configuration manager write or restore the locker's configuration, and then adds an icon, a
 * desktop.ini and an internet shortcut so the shell shows the folder as a locker. Create checks
 * connectivity first, and on failure it removes the encrypted directory only if that directory is
 * still empty, turning each exception into a failed Result with a localized message. Restore picks
 * a free path unless told to overwrite, writes that path back into the Recent entry, and rebuilds
 * the shell files through static helpers that other callers can use as well. The icon is copied
 * before desktop.ini refers to it by name.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Structure;
using EvriLix.FileSystem.Structure.Locker;
using EvriLix.Infrastructure.AppFeatures;
using EvriLix.Infrastructure.Config;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SharedLib;
using EvriLix.SystemBase.Utils;
using ApplicationSettings = EvriLix.Data.ApplicationSettings;

namespace EvriLix.FileSystem.LockerCreation
{
    [AppScope(Scope.Account)]
    public class LockerContainerCreator
    {
        /// <summary>
        /// Writes the locker's configuration for a new locker and restores it from a Recent entry
        /// when rebuilding one.
        /// </summary>
        private readonly ConfigurationManager _lockerConfigurationManager;
        private readonly IConnectivityClient _connectivityClient;
        /// <summary>
        /// A bare file name: it is copied into each locker folder and referenced by this name from
        /// both desktop.ini and the shortcut, so all three must agree.
        /// </summary>
        private const string IconName = @"locker.ico";
        private const string UrlFileName = @"Get EvriLix.url";
        private const string DesktopIniName = @"desktop.ini";

        /// <summary>
        /// Shell call used by CreateDesktopIni to record the folder's icon in its desktop.ini.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("Shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern uint SHGetSetFolderCustomSettings(ref LPSHFOLDERCUSTOMSETTINGS pfcs, string pszPath, uint dwReadWrite);

        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public LockerContainerCreator(ConfigurationManager lockerConfigurationManager, IConnectivityClient connectivityClient)
        {
            _lockerConfigurationManager = lockerConfigurationManager;
            _connectivityClient = connectivityClient;
        }

        public async Task<Result<LockerCreateResult>> Create(Folder destination)
        {
            // The locker object is built outside the try so both catch blocks can reach its
            // EncryptedPath for cleanup.
            var lockerPath = LockerContainerPath.Extended(destination.Path);
            var locker = new LockerContainer(lockerPath);

            try
            {
                if (!await _connectivityClient.IsInternetConnectionAvailable(true))
                {
                    // Thrown rather than returned so that the general catch logs it and formats it
                    // into FailedCreateLocker like any other failure.
                    throw new Exception("No internet access");
                }

                // The encrypted directory must exist before its path is handed to the
                // configuration manager.
                IO.CreateDirectory(locker.EncryptedPath);
                await _lockerConfigurationManager.Create(lockerPath, locker.EncryptedPath);
                AddLockerIcon(lockerPath);

                await CreateDesktopIni(lockerPath);
                await CreateURL(lockerPath);

                return Result.Ok(new LockerCreateResult(locker.Path));
            }
            catch (PathTooLongException ptle)
            {
                // Only an empty encrypted directory is removed, so a failure after content was
                // written there leaves that content in place.
                if (IO.DirectoryExists(locker.EncryptedPath) && IO.DirectoryIsEmpty(locker.EncryptedPath))
                    IO.DeleteDirectory(locker.EncryptedPath);

                _logger.Error("Failed to create locker container, path is too long", ptle);

                // The message depends on the location: a path under the default cloud locker path
                // gets NameTooLongError, and any other path gets PathTooLongError.
                return Result.Fail<LockerCreateResult>(lockerPath.StartsWith(Constants.DefaultCloudLockerPath)
                    ? Strings.NameTooLongError
                    : Strings.PathTooLongError);
            }
            catch (Exception e)
            {
                if (IO.DirectoryExists(locker.EncryptedPath) && IO.DirectoryIsEmpty(locker.EncryptedPath))
                    IO.DeleteDirectory(locker.EncryptedPath);

                _logger.Error("Failed to create locker container", e);

                return Result.Fail<LockerCreateResult>(string.Format(Strings.FailedCreateLocker, e.Message));
            }
        }

        public async Task<Result<LockerCreateResult>> Restore(Recent recent, ContainerGuids guids, bool overwrite = false)
        {
            try
            {
                var lockerPath = LockerContainerPath.Extended(recent.Path);
                if (!overwrite)
                {
                    // Without overwrite, the requested path is swapped for a free one when a
                    // folder is already there.
                    lockerPath = FileSystemManager.ResolveFolderUniquePath(lockerPath);
                }
                // The Recent entry gets the final path before the configuration restore reads it.
                recent.Path = lockerPath;

                var locker = new LockerContainer(lockerPath);

                IO.CreateDirectory(locker.EncryptedPath);
                // The parent of a cloud locker, the folder named after its id, is marked hidden,
                // keeping its other attributes; a local locker's parent is the user's own folder.
                var dir = recent.IsCloudLocker ? new DirectoryInfo(locker.Path).Parent : null;
                if (dir != null)
                    dir.Attributes |= FileAttributes.Hidden;

                await _lockerConfigurationManager.Restore(recent, guids);

                AddLockerIcon(lockerPath);

                // Errors here are swallowed inside the helper, so a shell-file problem does not
                // fail an otherwise successful restore.
                await ReCreateLockerSystemFiles(lockerPath);

                return Result.Ok(new LockerCreateResult(locker.Path));
            }
            catch (Exception e)
            {
                return Result.Fail<LockerCreateResult>(string.Format(Strings.FailedCreateLocker, e.Message));
            }
        }

        /// <summary>
        /// Best effort: the icon and the shortcut are skipped if they are already present, and an
        /// existing desktop.ini is kept. Any exception is swallowed, and a failing step also skips
        /// the steps after it.
        /// </summary>
        public static async Task ReCreateLockerSystemFiles(string path)
        {
            try
            {
                CopyIcon(path);

                if (!DesktopIniExists(path))
                    await CreateDesktopIni(path);

                await CreateURL(path);
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// Writes the shell class section, lets the shell API add the icon entry, and then marks
        /// the folder read-only, because Windows honours a folder's desktop.ini only when the
        /// folder has the read-only or system attribute.
        /// </summary>
        public static async Task CreateDesktopIni(string directory)
        {
            var iniPath = IO.PathCombine(directory, DesktopIniName);
            using (var stream = IO.Create(iniPath))
            using (var writer = new StreamWriter(stream))
            {
                await writer.WriteLineAsync(@"[.ShellClassInfo]");
                await writer.WriteLineAsync(@"DirectoryClass=EvriLix");
                await writer.WriteLineAsync(@"InfoTip=Encrypted locker");
                await writer.WriteLineAsync(@"[ViewState]");
                await writer.WriteLineAsync(@"FolderType = Generic");
            }

            // The mask selects only the icon file, so the shell ignores the other fields of the
            // struct.
            var settings = new LPSHFOLDERCUSTOMSETTINGS
            {
                dwMask = 0x00000010, //FCSM_ICONFILE
                iIconIndex = 0,
                pszIconFile = IconName
            };
            const uint FCS_FORCEWRITE = 0x00000002;
            SHGetSetFolderCustomSettings(ref settings, directory, FCS_FORCEWRITE);
            IO.SetAttributes(directory, IO.GetAttributes(directory) | FileAttributes.ReadOnly);
        }

        public static bool DesktopIniExists(string directory)
        {
            return IO.FileExists(IO.PathCombine(directory, DesktopIniName));
        }

        /// <summary>
        /// An existing shortcut is left untouched. A new one is marked read-only after it is
        /// written.
        /// </summary>
        private static async Task CreateURL(string directory)
        {
            var filePath = Path.Combine(directory, UrlFileName);
            if (IO.FileExists(filePath))
            {
                return;
            }
            using (var stream = IO.Create(filePath))
            using (var writer = new StreamWriter(stream))
            {
                await writer.WriteLineAsync(@"[InternetShortcut]");
                await writer.WriteLineAsync(@"URL=https://vault.example/");
                await writer.WriteLineAsync(@"IconFile=locker.ico");
                await writer.WriteLineAsync(@"IconIndex=0");
            }
            IO.SetAttributes(filePath, FileAttributes.ReadOnly);
           
        }

        /// <summary>
        /// Virtual so a subclass can change how the icon is placed. Both Create and Restore go
        /// through it.
        /// </summary>
        public virtual void AddLockerIcon(string directory)
        {
            CopyIcon(directory);
        }

        /// <summary>
        /// An icon already present is kept. Otherwise it is copied from the directory holding the
        /// application assembly, with overwriting allowed.
        /// </summary>
        public static void CopyIcon(string directory)
        {
            if (IO.FileExists(IO.PathCombine(directory, IconName))) return;
            IO.CopyFile(IO.PathCombine(IO.GetDirectoryName(ApplicationSettings.AssemblyPath), IconName), IO.PathCombine(directory, IconName), true);
        }

        /// <summary>
        /// Sequential layout with Auto charset so the fields line up with the native structure.
        /// String fields are marshalled as wide-character pointers.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private struct LPSHFOLDERCUSTOMSETTINGS
        {
            public UInt32 dwSize;
            public UInt32 dwMask;
            public IntPtr pvid;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string pszWebViewTemplate;
            public UInt32 cchWebViewTemplate;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string pszWebViewTemplateVersion;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string pszInfoTip;
            public UInt32 cchInfoTip;
            public IntPtr pclsid;
            public UInt32 dwFlags;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string pszIconFile;
            public UInt32 cchIconFile;
            public Int32 iIconIndex;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
            public string pszLogo;
            public UInt32 cchLogo;
        }
    }
}
