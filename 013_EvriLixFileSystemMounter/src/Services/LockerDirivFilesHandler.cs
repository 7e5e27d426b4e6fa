/*
 * Repairs a locker's encrypted folder when its DirIV files carry the incorrect name. The bytes of
 * a directory's DirIV file are used as the IV for encrypting and decrypting the names in that
 * directory. FixDirivFiles chooses between two repairs. With only incorrect DirIVs present, the
 * DirIV files throughout the tree are renamed. With both kinds at the root, each top-level folder
 * and file name is tested against both IVs and, if needed, re-encrypted under the correct IV.
 * Entries with long names keep their encrypted name in a companion .name file, which is rewritten
 * instead. Every move goes through a retry with doubling delays.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.Diriv;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Mounter.Helpers.Crypto;
using EvriLix.FileSystem.Mounter.Interfaces;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using ZetaLongPaths;
using IO = EvriLix.SystemBase.IO;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace EvriLix.FileSystem.Mounter.Services
{
    [AppScope(Scope.ProcessSingleton, isChildScope: true, appUsing: AppUsing.FileSystemMounter)]
    public class LockerDirivFilesHandler : ILockerDirivFilesHandler    {
        private readonly IDirivEventsService _dirivEventsService;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// The backoff base is doubled by BACK_OFF_EXPONENT after each failed attempt in
        /// CallWithRetry.
        /// </summary>
        private const int BACK_OFF_BASE_MS = 250;
        private const int BACK_OFF_EXPONENT = 2;
        private const int MAX_RENAME_RETRIES = 3;
        /// <summary>
        /// The collision loops run i from 1 to 255, so a name gets at most 255 numbered
        /// alternatives.
        /// </summary>
        private const int MAX_RENAME_ATTEMPTS = 256;
        private const string DIRIV_EXTENSION = ".diriv";
        /// <summary>
        /// The full file names are compared against entries; the bare names below are compared
        /// against a .diriv file's name without its extension.
        /// </summary>
        private static readonly string CorrectDirivFileName = "_locker" + DIRIV_EXTENSION;
        private static readonly string IncorrectDirivFileName = "gocryptfs" + DIRIV_EXTENSION;
        private const string CORRECT_DIRIV_NAME = "_locker";
        private const string INCORRECT_DIRIV_NAME = "gocryptfs";
        private const string CONFIG_FILE_NAME = "_locker.config";
        private const string NLSYNC_FILE_PREFIX = "._sync_";       
        private const string LONG_NAME_EXTENSION = ".name";
        private const string LONG_NAME_INFIX = ".longname.";


        public LockerDirivFilesHandler(IDirivEventsService dirivEventsService, IMelranexLogger logger)
        {
            _dirivEventsService = dirivEventsService;
            _logger = logger;
        }

        /// <summary>
        /// Returns Ok without raising any events when no incorrect DirIV exists at the locker root.
        /// Otherwise it raises a start event, runs one of the two repairs and ends with a success
        /// event, or with a fail event and a failed Result if anything throws.
        /// </summary>
        public async Task<Result> FixDirivFiles(string encryptedLockerPath, byte[] volumeKeyBytes)
        {
            var correctDirivFullName = IO.PathCombine(encryptedLockerPath, CorrectDirivFileName);
            var incorrectDirivFullName = IO.PathCombine(encryptedLockerPath, IncorrectDirivFileName);
            // This is checked before anything changes, so the branch below reflects the state on
            // entry.
            var containsCorrectDiriv = IO.FileExists(correctDirivFullName);
            
            if (!IO.FileExists(incorrectDirivFullName))
            {
                return Result.Ok();
            }
            
            _logger.Info("Attemptiing to fix erroneous DirIV file state.");
            _dirivEventsService.LockerDirivFixStart();
            
            try
            {
                // With only the incorrect DirIV present, the DirIV files are just renamed and no
                // names are touched. With both present, each name has to be tested against both
                // IVs, so the names are re-encrypted instead.
                if (!containsCorrectDiriv)
                {
                    _logger.Warning("Incorrect DirIV found in locker container, attempting fix.");
                    await RenameDirivFiles(encryptedLockerPath);
                }
                else                
                {
                    _logger.Warning("Multiple DirIVs found in locker container, attempting fix.");
                    await ReEncryptLockerNames(encryptedLockerPath, volumeKeyBytes);
                }

                _logger.Info("Locker container DirIVs have been fixed.");
                _dirivEventsService.LockerDirivFixSuccess();
                
                return Result.Ok();
            }
            catch (CryptographicException ex)
            {
                _logger.Error("Error while fixing wrong locker file names.", ex);
                _dirivEventsService.LockerDirivFixFail();
                return Result.Fail(Strings.LockerDirivFixErrorSingle, ex);
            }
            catch (Exception ex)
            {
                _logger.Error("Error while fixing wrong locker file names.", ex);
                _dirivEventsService.LockerDirivFixFail();
                return Result.Fail(string.Format(Strings.LockerDirivFixErrorWithString, ex.Message));
            }
        }

        /// <summary>
        /// Works only on the entries directly in the locker root, folders before files. It then
        /// moves the incorrect root DirIV to a .bak file, so a later FixDirivFiles finds no
        /// incorrect DirIV and returns at once. The cipher is disposed when the method ends.
        /// </summary>
        private async Task ReEncryptLockerNames(string encryptedLockerPath, byte[] volumeKeyBytes)
        {
            using var cipher = new FileNameCipher(volumeKeyBytes);
            await FixLockerFolderNames(encryptedLockerPath, cipher);
            await FixLockerFileNames(encryptedLockerPath, cipher);
            
            var badDirivFile = IO.PathCombine(encryptedLockerPath, IncorrectDirivFileName);
            await TryMoveFile(badDirivFile, badDirivFile + ".bak");
        }

        /// <summary>
        /// Returns true only when every .diriv file directly in the folder has the incorrect name,
        /// compared case-sensitively. A folder with no .diriv files also gives true, because All is
        /// true on an empty set.
        /// </summary>
        private static bool IsUpdateRequired(string encryptedLockerPath) 
        {
            var dirivs = IO.GetFiles(encryptedLockerPath, "*" + DIRIV_EXTENSION, System.IO.SearchOption.TopDirectoryOnly);
            return dirivs.All(df => df.NameWithoutExtension.Equals(INCORRECT_DIRIV_NAME));
        }

        /// <summary>
        /// If the top of the folder qualifies, every incorrect DirIV anywhere below it is renamed
        /// to the correct name in its own directory. A folder that already has any other .diriv at
        /// its top is left entirely untouched.
        /// </summary>
        private async Task RenameDirivFiles(string path) 
        {
            if (!IsUpdateRequired(path))
            {
                _logger.Debug($"{path} does not need diriv fix.");
                return;
            }

            _logger.Debug($"Fixing dirivs in {path}");
            var badDirivs = IO.GetFiles(path, INCORRECT_DIRIV_NAME + DIRIV_EXTENSION, System.IO.SearchOption.AllDirectories);

            foreach (var df in badDirivs)
            {
                var newName = IO.PathCombine(df.DirectoryName, CorrectDirivFileName);
                await TryMoveFile(df.FullName, newName);
            }
        }

        /// <summary>
        /// Both IVs are read from the locker root and used for every top-level folder. A folder is
        /// skipped if its name already decrypts with the correct IV, renamed if it decrypts only
        /// with the incorrect IV, and logged and left if it decrypts with neither.
        /// </summary>
        private async Task FixLockerFolderNames(string path, FileNameCipher cipher)
        {
            var correctDiriv = GetCorrectDirivBytes(path);
            var incorrectDiriv = GetIncorrectDirivBytes(path);
            var folders = IO.GetDirectories(path, "*", System.IO.SearchOption.TopDirectoryOnly);

            foreach (var folder in folders)
            {
                var name = folder.Name;
                if (IsIgnoredFile(name))
                {
                    continue;
                }

                _logger.Debug($"Processing folder {name}...");

                var decryptedName = DecryptFileName(cipher, folder.FullName, correctDiriv);

                if (decryptedName != null)
                {
                    _logger.Debug($"Decrypted correct name, moving on.");
                    continue;
                }

                decryptedName = DecryptFileName(cipher, folder.FullName, incorrectDiriv);
                if (decryptedName == null)
                {
                    _logger.Info($"Unable to decrypt name: {name}");
                    continue;
                }
                
                await RenameFolder(cipher, folder, decryptedName, correctDiriv);
            }
        }

        /// <summary>
        /// Applies the same decision sequence as FixLockerFolderNames to the top-level files.
        /// DirIV, config, .name and sync files are skipped.
        /// </summary>
        private async Task FixLockerFileNames(string path, FileNameCipher cipher)
        {
            var correctDiriv = GetCorrectDirivBytes(path);
            var incorrectDiriv = GetIncorrectDirivBytes(path);
            var files = IO.GetFiles(path, "*", System.IO.SearchOption.TopDirectoryOnly);

            foreach (var file in files)
            {
                var name = file.Name;
                if (IsIgnoredFile(name))
                {
                    _logger.Debug($"Ignoring file {name}");
                    continue;
                }

                _logger.Debug($"Processing file {name}");
   
                var decryptedName = DecryptFileName(cipher, file.FullName, correctDiriv);

                if (decryptedName != null)
                {
                    _logger.Debug($"Decrypted correct name, moving on.");
                    continue;
                }

                decryptedName = DecryptFileName(cipher, file.FullName, incorrectDiriv);
                if (decryptedName == null)
                {
                    _logger.Debug($"Unable to decrypt name: {name}");
                    continue;
                }
                
                await RenameFile(cipher, file, decryptedName, correctDiriv); 
            }
        }

        /// <summary>
        /// A short name is re-encrypted into the file's own name and the file is moved. A long name
        /// lives in its companion .name file, so only that file's text is rewritten, and the file
        /// keeps its name on disk.
        /// </summary>
        private async Task RenameFile(FileNameCipher cipher, ZlpFileInfo file, PaddedString decryptedName, byte[] iv)
        {
            if (!IsLongFileName(file.Name))
            {
                await TryRenameShortFile(cipher, file, decryptedName, iv);
                return;
            }
            
            var nameFile = GetNameOfNameFileOfLongFileName(file.FullName);
            TryRenameLongFileName(cipher, nameFile, decryptedName, iv);
        }

        private async Task RenameFolder(FileNameCipher cipher, ZlpDirectoryInfo directory, PaddedString decryptedName, byte[] iv)
        {
            // The folder's own DirIV files are renamed before the folder is moved, while its
            // current path is still the one held in directory.
            await RenameDirivFiles(directory.FullName);
            if (!IsLongFileName(directory.Name))
            {
                await TryRenameShortFolder(cipher, directory, decryptedName, iv);
                return;
            }
            
            var nameFile = GetNameOfNameFileOfLongFileName(directory.FullName);
            TryRenameLongFileName(cipher, nameFile, decryptedName, iv);
        }

        private async Task TryRenameShortFile(FileNameCipher cipher, ZlpFileInfo file, PaddedString decryptedName, byte[] iv)
        {
            // The decrypted name is encrypted again with the correct IV that the caller passes in.
            var encryptedName = cipher.EncryptFileName(decryptedName, iv);
            var newPath = IO.PathCombine(file.DirectoryName, encryptedName);

            // On a name collision, " (1)" through " (255)" are tried; if all are taken the file is
            // left unrenamed without an error. Example: "a.txt" becomes "a (1).txt", because the
            // extension keeps its dot.
            if (!File.Exists(newPath))
            {
                _logger.Debug($"Renaming file {file.Name} to {encryptedName}");
                await TryMoveFile(file, newPath);
                return;
            }

            var nameWithoutExtension = IO.GetFileNameWithoutExtension(decryptedName.Name);
            var extension = IO.GetExtension(decryptedName.Name);
            
            for (var i = 1; i < MAX_RENAME_ATTEMPTS; i++)
            {
                var potentialNewName = $"{nameWithoutExtension} ({i}){extension}";
                encryptedName = cipher.EncryptFileName(new PaddedString(potentialNewName),iv);
                newPath = IO.PathCombine(file.DirectoryName, encryptedName);

                if (File.Exists(newPath))
                {
                    continue;
                }
                
                _logger.Debug($"Renaming file {file.Name} to {encryptedName}");
                await TryMoveFile(file, newPath);
                return;
            }
        }

        private async Task TryRenameShortFolder(FileNameCipher cipher, ZlpDirectoryInfo directory, PaddedString decryptedName, byte[] iv)
        {
            var encryptedName = cipher.EncryptFileName(decryptedName, iv);
            // The collision check is against directories only, in the parent of the folder being
            // renamed.
            var newPath = IO.PathCombine(directory.Parent.FullName, encryptedName);

            if (!Directory.Exists(newPath))
            {
                _logger.Debug($"Renaming folder {directory.Name} to {encryptedName}");
                await TryMoveFolder(directory, newPath);
                return;
            }

            // Folders are suffixed on the whole name, so "docs.v2" collides into "docs.v2 (1)".
            var nameWithoutExtension = decryptedName.Name;
            
            for (var i = 1; i < MAX_RENAME_ATTEMPTS; i++)
            {
                var potentialNewName = $"{nameWithoutExtension} ({i})";
                encryptedName = cipher.EncryptFileName(new PaddedString(potentialNewName), iv);
                newPath = IO.PathCombine(directory.Parent.FullName, encryptedName);

                if (Directory.Exists(newPath))
                {
                    continue;
                }
                
                _logger.Debug($"Renaming file {directory.Name} to {encryptedName}");
                await TryMoveFolder(directory, newPath);
                return;
            }
        }

        /// <summary>
        /// Collisions are checked against the contents of the ".name" files in the same directory.
        /// The index has no parentheses here, e.g. "a 1.txt".
        /// </summary>
        private void TryRenameLongFileName(FileNameCipher cipher, string nameFile, PaddedString decryptedName, byte[] iv)
        {
            // If all 255 numbered names are already present, the .name file is left as it was.
            var names = GetLongFileNamesInDirectory(IO.GetDirectoryName(nameFile));
            var encryptedName = cipher.EncryptFileName(decryptedName, iv);
            if (!names.ContainsKey(encryptedName))
            {
                _logger.Debug($"Renaming long name {names} to {encryptedName} in {nameFile}");
                // Only the text of the .name file changes, and this write is not wrapped in
                // CallWithRetry.
                File.WriteAllText(nameFile, encryptedName);
                return;
            }

            var nameWithoutExtension = IO.GetFileNameWithoutExtension(decryptedName.Name);
            var extension = IO.GetExtension(decryptedName.Name);

            for (var i = 1; i < MAX_RENAME_ATTEMPTS; i++)
            {
                var newNameWithIndex = $"{nameWithoutExtension} {i}{extension}";
                var encryptedNewName = cipher.EncryptFileName(new PaddedString(newNameWithIndex), iv);
                if (names.ContainsKey(encryptedNewName))
                {
                    continue;
                }
                
                _logger.Debug($"Renaming long name {names} to {encryptedNewName} in {nameFile}");
                File.WriteAllText(nameFile, encryptedNewName);
                return;
            }
        }

        /// <summary>
        /// All three move helpers go through CallWithRetry with MAX_RENAME_RETRIES, so a move gives
        /// up after three Win32 failures.
        /// </summary>
        private Task TryMoveFile(string filePath, string newPath)
        {
            return CallWithRetry(() => { IO.MoveFile(filePath, newPath); }, MAX_RENAME_RETRIES);
        }
        
        private Task TryMoveFile(ZlpFileInfo file, string newPath)
        {
            return CallWithRetry(() => { file.MoveTo(newPath, false); }, MAX_RENAME_RETRIES);
        }

        private Task TryMoveFolder(ZlpDirectoryInfo directory, string newPath)
        {
            return CallWithRetry(() => { directory.MoveTo(newPath); }, MAX_RENAME_RETRIES);
        }

        /// <summary>
        /// Only a Win32Exception is retried; any other exception leaves at once. The loop exits
        /// through break before Task.Delay, so a success waits no further. Trace with the
        /// constants: the first failure waits 250 ms, the second waits 500 ms, and the third, with
        /// numTries at 3, is rethrown. The rethrown exception reaches FixDirivFiles, which turns it
        /// into a failed Result.
        /// </summary>
        private async Task CallWithRetry(Action action, int maxRetries)
        {
            var numTries = 0;
            var backOff = BACK_OFF_BASE_MS;
            while (true)
            {
                numTries++;
                try
                {
                    action();
                    break;
                }
                catch (Win32Exception e)
                {
                    if (numTries >= maxRetries)
                    {
                        _logger.Error($"Retry count exceeded: {numTries}");
                        throw;
                    }

                    _logger.Warning($"{e.Message}\r\nRetrying {numTries}...");
                }
                
                await Task.Delay(backOff);
                backOff *= BACK_OFF_EXPONENT;
            }
        }
        
        /// <summary>
        /// Every comparison ignores case. Names ending in .name, the two DirIV names, the config
        /// file and names starting with the sync prefix are never decrypted or renamed.
        /// </summary>
        private static bool IsIgnoredFile(string fileName)
        {
            return IsNameFileOfLongFileName(fileName) ||
                   fileName.Equals(CorrectDirivFileName, StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.Equals(IncorrectDirivFileName, StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.Equals(CONFIG_FILE_NAME, StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.StartsWith(NLSYNC_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A missing DirIV yields an empty array instead of an exception. The length check in
        /// DecryptFileName rejects that array for any nonzero block size, so every name falls
        /// through to the other IV.
        /// </summary>
        private static byte[] GetCorrectDirivBytes(string path)
        {
            var correctDirivPath = IO.PathCombine(path, CorrectDirivFileName);
            if(!IO.FileExists(correctDirivPath))
            {
                return Array.Empty<byte>();
            }
            return File.ReadAllBytes(correctDirivPath);
        }

        private static byte[] GetIncorrectDirivBytes(string path)
        {
            var incorrectDirivPath = IO.PathCombine(path, IncorrectDirivFileName);
            if(!IO.FileExists(incorrectDirivPath))
            {
                return Array.Empty<byte>();
            }
            return File.ReadAllBytes(incorrectDirivPath);
        }

        /// <summary>
        /// Returns null without calling the cipher when the IV length differs from the cipher's
        /// block size. The callers treat a null here as meaning the name does not decrypt with this
        /// IV.
        /// </summary>
        private static PaddedString DecryptFileName(FileNameCipher cipher, string filePath, byte[] iv)
        {
            if (iv.Length != cipher.BlockSize)
            {
                return null;
            }

            var fileName = IO.GetFileName(filePath);
            if (!IsLongFileName(fileName))
            {
                return cipher.DecryptFileName(fileName, iv);
            }
            
            // For a long name, the encrypted text is read from the companion .name file, not from
            // the entry's own name.
            var nameFile = GetNameOfNameFileOfLongFileName(filePath);
            var nameFromNameFile = File.ReadAllText(nameFile);
            return cipher.DecryptFileName(nameFromNameFile, iv);
        }

        /// <summary>
        /// Maps each .name file's content to that file's name. If two .name files hold the same
        /// content, Dictionary.Add throws an ArgumentException, which ends the whole fix as a
        /// failure.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, string> GetLongFileNamesInDirectory(string path)
        {
            var result = new System.Collections.Generic.Dictionary<string, string>();
            var files = IO.GetFiles(path, "*" + LONG_NAME_EXTENSION, System.IO.SearchOption.TopDirectoryOnly);
            foreach (var file in files)
            {
                var content = File.ReadAllText(file.FullName);
                result.Add(content, file.Name);
            }

            return result;
        }

        /// <summary>
        /// A name counts as long if it contains the infix in any letter case, so ".LONGNAME."
        /// matches as well.
        /// </summary>
        public static bool IsLongFileName(string fileName)
        {
            return fileName.ToLowerInvariant().Contains(LONG_NAME_INFIX);
        }

        public static bool IsNameFileOfLongFileName(string fileName)
        {
            return fileName.EndsWith(LONG_NAME_EXTENSION, true, CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// The companion file sits beside the entry, named as its full path plus .name; for
        /// example, "X.longname.Y" pairs with "X.longname.Y.name".
        /// </summary>
        public static string GetNameOfNameFileOfLongFileName(string filePath)
        {
            return filePath + LONG_NAME_EXTENSION;
        }       
    }
}
