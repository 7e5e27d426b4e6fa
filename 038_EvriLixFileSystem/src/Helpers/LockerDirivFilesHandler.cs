/*
 * Repairs an encrypted locker container whose directory IV files are named gocryptfs.diriv instead
 * of _locker.diriv. FixDirivFiles is the only member that changes anything on disk. When only the
 * wrong file sits at the root, it renames every wrong IV file in the tree. When both files sit at
 * the root, it re-encrypts top-level names that decrypt only under the wrong IV so that they
 * decrypt under the correct one, then moves the wrong root IV aside. Every move goes through
 * CallWithRetry. Long names are handled by rewriting their ".name" companion file rather than by
 * moving the entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Functional;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Helpers.Crypto;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SharedLib;
using ZetaLongPaths;

namespace EvriLix.FileSystem.Helpers
{
    public static class LockerDirivFilesHandler
    {
        /// <summary>
        /// Retry waits start at 250 ms and double after each failed try, so three tries wait 250 ms
        /// and then 500 ms before the third try.
        /// </summary>
        private const int BACK_OFF_BASE_MS = 250;
        private const int BACK_OFF_EXPONENT = 2;
        private const int MAX_RENAME_RETRIES = 3;
        /// <summary>
        /// Collision suffixes run from 1 to one less than this value, which gives 255 candidate
        /// names.
        /// </summary>
        private const int MAX_RENAME_ATTEMPTS = 256;
        private const string DIRIV_EXTENSION = ".diriv";
        private const string CORRECT_DIRIV_NAME = "_locker";
        private const string INCORRECT_DIRIV_NAME = "gocryptfs";
        private const string CONFIG_FILE_NAME = "_locker.config";
        private const string NLSYNC_FILE_PREFIX = "._sync_";
        private const string LONG_NAME_EXTENSION = ".name";
        private const string LONG_NAME_INFIX = ".longname.";

        private static readonly string CorrectDirivFileName = CORRECT_DIRIV_NAME + DIRIV_EXTENSION;
        private static readonly string IncorrectDirivFileName = INCORRECT_DIRIV_NAME + DIRIV_EXTENSION;
        private static readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Returns Ok and does nothing when no gocryptfs.diriv exists at the root. Exceptions
        /// thrown during the fix are not rethrown; they become a failed Result after being logged
        /// and reported. volumeKeyBytes is used only when both IV files exist.
        /// </summary>
        public static async Task<Result> FixDirivFiles(string encryptedLockerPath, byte[] volumeKeyBytes)
        {
            string correctDirivFile = IO.PathCombine(encryptedLockerPath, CorrectDirivFileName);
            string incorrectDirivFile = IO.PathCombine(encryptedLockerPath, IncorrectDirivFileName);
            bool hasCorrectDiriv = IO.FileExists(correctDirivFile);
            bool hasIncorrectDiriv = IO.FileExists(incorrectDirivFile);

            if (!hasIncorrectDiriv)
            {
                return Result.Ok();
            }

            // The attempt event fires only once a wrong IV has been found, and each attempt then
            // ends with either a success event or a failed event.
            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerDirivFix, AnalyticsAction.DirivFixAttempt);

            try
            {
                // With only the wrong IV at the root, the fix is a plain rename. If the root also
                // holds any other .diriv file, RenameDirivFiles does nothing, yet success is still
                // reported.
                if (!hasCorrectDiriv)
                {
                    // This is in case we got duplicated incorrect gocryptfs
                    // dirivs after some previous malfunction in locker sync.
                    _logger?.Warning("Incorrect DIRIV found in locker container, attempting fix.");

                    // Rename wrong gocryptfs dirivs to correct _locker ones.
                    await RenameDirivFiles(encryptedLockerPath);

                    // This was the simplest fix. Our work here is done.
                }
                else
                {
                    _logger?.Warning("Multiple DIRIVs found in locker container, attempting fix.");

                    // Both IV files exist here, so names that were encrypted under the wrong IV
                    // must be re-encrypted with the correct one.
                    await ReEncryptLockerNames(encryptedLockerPath, volumeKeyBytes);
                }

                _logger?.Info("Locker container DIRIVs have been fixed.");

                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerDirivFix, AnalyticsAction.DirivFixSuccessful);

                return Result.Ok();
            }
            catch (CryptographicException cryptoEx)
            {
                // This catch has to stay ahead of the general one. It keeps the exception inside a
                // typed failure, whereas any other exception is reduced to its message in the
                // failure text.
                _logger?.Error("Error while fixing wrong locker file names.", cryptoEx);

                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerDirivFix, AnalyticsAction.DirivFixFailed);

                return Result.Fail<CryptographicException>(Strings.LockerDirivFixErrorSingle, cryptoEx);
            }
            catch (Exception exception)
            {
                _logger?.Error("Error while fixing wrong locker file names.", exception);

                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerDirivFix, AnalyticsAction.DirivFixFailed);

                return Result.Fail(string.Format(Strings.LockerDirivFixErrorWithString, exception.Message));
            }
        }

        /// <summary>
        /// The cipher is disposed only after both passes and the final move have finished.
        /// </summary>
        private static async Task ReEncryptLockerNames(string encryptedLockerPath, byte[] volumeKeyBytes)
        {
            using (FileNameCipher cipher = new FileNameCipher(volumeKeyBytes))
            {
                // Folders are handled before files. Each pass rereads both IV files from the root.
                await FixLockerFolderNames(encryptedLockerPath, cipher);
                await FixLockerFileNames(encryptedLockerPath, cipher);

                // The wrong root IV is moved to ".bak" only after both passes, because each pass
                // reads its bytes from this path. Once it is gone, a later run finds no wrong IV
                // and returns early.
                string incorrectDirivFile = IO.PathCombine(encryptedLockerPath, IncorrectDirivFileName);
                await TryMoveFile(incorrectDirivFile, incorrectDirivFile + ".bak");
            }
        }

        private static bool IsUpdateRequired(string encryptedLockerPath)
        {
            // All() returns true on an empty sequence, so a folder with no top-level .diriv file
            // also counts as needing the fix. One .diriv file with any other base name makes the
            // result false.
            return IO.GetFiles(encryptedLockerPath, "*" + DIRIV_EXTENSION, SearchOption.TopDirectoryOnly).All(df => df.NameWithoutExtension.Equals(INCORRECT_DIRIV_NAME));
        }

        private static async Task RenameDirivFiles(string path)
        {
            if (!IsUpdateRequired(path))
            {
                _logger?.Debug($"{path} does not need diriv fix.");
                return;
            }

            _logger.Debug("Fixing dirivs in " + path);

            // The search covers the whole subtree, even though the check above looked only at the
            // top level. Each IV file found is renamed inside its own folder.
            ZlpFileInfo[] dirivFiles = IO.GetFiles(path, INCORRECT_DIRIV_NAME + DIRIV_EXTENSION, SearchOption.AllDirectories);

            foreach (ZlpFileInfo dirivFile in dirivFiles)
            {
                // The target name is built in the same directory as the source, so each file keeps
                // its location.
                await TryMoveFile(dirivFile.FullName, IO.PathCombine(dirivFile.DirectoryName, CORRECT_DIRIV_NAME + DIRIV_EXTENSION));
            }
        }

        private static async Task FixLockerFolderNames(string path, FileNameCipher cipher)
        {
            // A missing IV file yields an empty array, which DecryptFileName rejects by length.
            // Every entry is then treated as undecryptable under that IV.
            byte[] correctDiriv = GetCorrectDirivBytes(path);
            byte[] incorrectDiriv = GetIncorrectDirivBytes(path);

            ZlpDirectoryInfo[] directories = IO.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);

            foreach (ZlpDirectoryInfo directory in directories)
            {
                string name = directory.Name;

                // Skips ".name" companions, both IV files, the config file and any entry starting
                // with the sync prefix, all compared case-insensitively.
                if (IsIgnoredFile(name))
                {
                    continue;
                }

                _logger?.Debug($"Processing folder {name}...");

                // An entry that already gives a non-null result under the correct IV is left
                // alone. Only entries that decrypt solely under the wrong IV are renamed; entries
                // that decrypt under neither are logged and skipped.
                PaddedString decryptedName = DecryptFileName(cipher, directory.FullName, correctDiriv);

                if (decryptedName != null)
                {
                    _logger?.Debug("Decrypted correct name, moving on.");
                    continue;
                }

                decryptedName = DecryptFileName(cipher, directory.FullName, incorrectDiriv);

                if (decryptedName == null)
                {
                    _logger?.Info($"Unable to decrypt name: {name}");
                    continue;
                }

                // The IV itself is passed as the re-encryption IV, so the new name matches the
                // folder's correct _locker.diriv.
                await RenameFolder(cipher, directory, decryptedName, correctDiriv);
            }
        }

        private static async Task FixLockerFileNames(string path, FileNameCipher cipher)
        {
            byte[] correctDiriv = GetCorrectDirivBytes(path);
            byte[] incorrectDiriv = GetIncorrectDirivBytes(path);

            // Only files directly under the root are visited here. Files inside subfolders are not
            // re-encrypted by this pass.
            ZlpFileInfo[] files = IO.GetFiles(path, "*", SearchOption.TopDirectoryOnly);

            foreach (ZlpFileInfo file in files)
            {
                string name = file.Name;

                if (IsIgnoredFile(name))
                {
                    _logger?.Debug($"Ignoring file {name}");
                    continue;
                }

                _logger?.Debug($"Processing file {name}");

                PaddedString decryptedName = DecryptFileName(cipher, file.FullName, correctDiriv);

                if (decryptedName != null)
                {
                    _logger?.Debug("Decrypted correct name, moving on.");
                    continue;
                }

                decryptedName = DecryptFileName(cipher, file.FullName, incorrectDiriv);

                if (decryptedName == null)
                {
                    _logger?.Debug($"Unable to decrypt name: {name}");
                    continue;
                }

                await RenameFile(cipher, file, decryptedName, correctDiriv);
            }
        }

        /// <summary>
        /// A short name moves the file itself. A long name keeps the entry's on-disk name and
        /// rewrites only the encrypted name stored in its ".name" companion.
        /// </summary>
        private static async Task RenameFile(FileNameCipher cipher, ZlpFileInfo file, PaddedString decryptedName, byte[] iv)
        {
            if (!IsLongFileName(file.Name))
            {
                await TryRenameShortFile(cipher, file, decryptedName, iv);
                return;
            }

            string nameFileName = GetNameOfNameFileOfLongFileName(file.FullName);
            TryRenameLongFileName(cipher, nameFileName, decryptedName, iv);
        }

        private static async Task RenameFolder(FileNameCipher cipher, ZlpDirectoryInfo directory, PaddedString decryptedName, byte[] iv)
        {
            // The folder's own IV files are fixed first, while directory.FullName still names the
            // folder's current location; moving the folder first would leave that old path
            // pointing nowhere.
            await RenameDirivFiles(directory.FullName);

            if (!IsLongFileName(directory.Name))
            {
                await TryRenameShortFolder(cipher, directory, decryptedName, iv);
                return;
            }

            string nameFileName = GetNameOfNameFileOfLongFileName(directory.FullName);
            TryRenameLongFileName(cipher, nameFileName, decryptedName, iv);
        }

        private static async Task TryRenameShortFile(FileNameCipher cipher, ZlpFileInfo file, PaddedString decryptedName, byte[] iv)
        {
            string encryptedFileName = cipher.EncryptFileName(decryptedName, iv);

            const int baseNameCheck = 1;

            string newPath = IO.PathCombine(file.DirectoryName, encryptedFileName);
            // Only an existing file blocks the name; TryRenameShortFolder checks for directories
            // instead.
            if (!Alphaleonis.Win32.Filesystem.File.Exists(newPath))
            {
                _logger?.Debug($"Renaming file {file.Name} to {encryptedFileName}");
                await TryMoveFile(file, newPath);
                return;
            }

            string fileNameWithoutExtension = IO.GetFileNameWithoutExtension(decryptedName.Name);
            string extension = IO.GetExtension(decryptedName.Name);

            // On a clash, suffixes " (1)" up to " (255)" are tried; if all 255 clash, the entry
            // keeps its old name. For "a.txt" the first try is "a (1).txt", because GetExtension
            // keeps its leading dot.
            for (int i = baseNameCheck; i < MAX_RENAME_ATTEMPTS; i++)
            {
                string name = $"{fileNameWithoutExtension} ({i}){extension}";
                encryptedFileName = cipher.EncryptFileName(new PaddedString(name), iv);
                newPath = IO.PathCombine(file.DirectoryName, encryptedFileName);

                if (!Alphaleonis.Win32.Filesystem.File.Exists(newPath))
                {
                    _logger?.Debug($"Renaming file {file.Name} to {encryptedFileName}");
                    await TryMoveFile(file, newPath);
                    return;
                }
            }
        }

        /// <summary>
        /// Same collision scheme as for files, but existence is tested with Directory.Exists and
        /// the move targets the parent folder.
        /// </summary>
        private static async Task TryRenameShortFolder(FileNameCipher cipher, ZlpDirectoryInfo directory, PaddedString decryptedName, byte[] iv)
        {
            string encryptedFileName = cipher.EncryptFileName(decryptedName, iv);

            const int baseNameCheck = 1;

            string newPath = IO.PathCombine(directory.Parent.FullName, encryptedFileName);
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(newPath))
            {
                _logger?.Debug($"Renaming folder {directory.Name} to {encryptedFileName}");
                await TryMoveFolder(directory, newPath);
                return;
            }

            // Folder names are not split at a dot, so the suffix goes at the very end: "v1.2"
            // becomes "v1.2 (1)", not "v1 (1).2".
            string fileNameWithoutExtension = decryptedName.Name;

            for (int i = baseNameCheck; i < MAX_RENAME_ATTEMPTS; i++)
            {
                string name = $"{fileNameWithoutExtension} ({i})";
                encryptedFileName = cipher.EncryptFileName(new PaddedString(name), iv);
                newPath = IO.PathCombine(directory.Parent.FullName, encryptedFileName);
                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(newPath))
                {
                    _logger?.Debug($"Renaming file {directory.Name} to {encryptedFileName}");
                    await TryMoveFolder(directory, newPath);
                    return;
                }
            }
        }

        /// <summary>
        /// Clashes are judged against the encrypted names stored in the folder's sibling ".name"
        /// files, not against entries on disk. The companion file is overwritten with the first
        /// free name; if all 255 suffixes clash, its content stays as it was.
        /// </summary>
        private static void TryRenameLongFileName(FileNameCipher cipher, string nameFile, PaddedString decryptedName, byte[] iv)
        {
            const int baseNameCheck = 1;

            // The lookup is built once, before any candidate is tried, from the folder that holds
            // the companion file.
            Dictionary<string, string> dictionary = GetLongFileNamesInDirectory(IO.GetDirectoryName(nameFile));

            string newEncryptedName = cipher.EncryptFileName(decryptedName, iv);
            if (!dictionary.ContainsKey(newEncryptedName))
            {
                _logger?.Debug($"Renaming long name {dictionary} to {newEncryptedName} in {nameFile}");
                Alphaleonis.Win32.Filesystem.File.WriteAllText(nameFile, newEncryptedName);
                return;
            }

            string fileNameWithoutExtension = IO.GetFileNameWithoutExtension(decryptedName.Name);
            string extension = IO.GetExtension(decryptedName.Name);

            for (int i = baseNameCheck; i < MAX_RENAME_ATTEMPTS; i++)
            {
                // This suffix has no parentheses, so "a.txt" becomes "a 1.txt", unlike short
                // names.
                string name = $"{fileNameWithoutExtension} {i}{extension}";
                string encryptedName = cipher.EncryptFileName(new PaddedString(name), iv);
                if (!dictionary.ContainsKey(encryptedName))
                {
                    _logger?.Debug($"Renaming long name {dictionary} to {encryptedName} in {nameFile}");
                    Alphaleonis.Win32.Filesystem.File.WriteAllText(nameFile, encryptedName);
                    return;
                }
            }
        }

        /// <summary>
        /// Each of the three move helpers wraps one move in CallWithRetry with three tries. They
        /// differ only in taking a string path or a file or directory object.
        /// </summary>
        private static Task TryMoveFile(string filePath, string newPath)
        {
            return CallWithRetry(() =>
            {
                IO.MoveFile(filePath, newPath);
            }, MAX_RENAME_RETRIES);
        }

        private static Task TryMoveFile(ZlpFileInfo file, string newPath)
        {
            return CallWithRetry(() =>
            {
                file.MoveTo(newPath, false);
            }, MAX_RENAME_RETRIES);
        }

        private static Task TryMoveFolder(ZlpDirectoryInfo directory, string newPath)
        {
            return CallWithRetry(() =>
            {
                directory.MoveTo(newPath);
            }, MAX_RENAME_RETRIES);
        }

        /// <summary>
        /// Only Win32Exception is retried; any other exception leaves at once without a wait. With
        /// maxRetries 3, tries start at about 0 ms, 250 ms and 750 ms, and the third failure is
        /// rethrown. A success breaks out before the delay.
        /// </summary>
        private static async Task CallWithRetry(Action action, int maxRetries)
        {
            int numTries = 0;
            int backOff = BACK_OFF_BASE_MS;
            do
            {
                numTries++;
                try
                {
                    action.Invoke();
                    break;
                }
                catch (Win32Exception ex)
                {
                    // numTries counts the tries made so far. On reaching maxRetries, the last
                    // Win32Exception is rethrown unchanged, so the caller sees the original error.
                    if (numTries >= maxRetries)
                    {
                        _logger?.Error($"Retry count exceeded: {numTries}");
                        throw;
                    }

                    _logger?.Warning($"{ex.Message}\r\nRetrying {numTries}...");
                }

                // The wait doubles after each failure: 250 ms, then 500 ms, then 1000 ms if more
                // tries were allowed.
                await Task.Delay(backOff);
                backOff *= BACK_OFF_EXPONENT;
            } while (numTries < maxRetries);
        }

        private static bool IsIgnoredFile(string fileName)
        {
            return IsNameFileOfLongFileName(fileName) ||
                   fileName.Equals(CorrectDirivFileName, StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.Equals(IncorrectDirivFileName, StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.Equals(CONFIG_FILE_NAME, StringComparison.InvariantCultureIgnoreCase) ||
                   fileName.StartsWith(NLSYNC_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Reads the whole IV file of the given folder. An absent file gives an empty array rather
        /// than an exception.
        /// </summary>
        private static byte[] GetCorrectDirivBytes(string path)
        {
            string correctDirivFile = IO.PathCombine(path, CorrectDirivFileName);

            if (!IO.FileExists(correctDirivFile))
            {
                return Array.Empty<byte>();
            }

            return Alphaleonis.Win32.Filesystem.File.ReadAllBytes(correctDirivFile);
        }

        private static byte[] GetIncorrectDirivBytes(string path)
        {
            string incorrectDirivFile = IO.PathCombine(path, IncorrectDirivFileName);

            if (!IO.FileExists(incorrectDirivFile))
            {
                return Array.Empty<byte>();
            }

            return Alphaleonis.Win32.Filesystem.File.ReadAllBytes(incorrectDirivFile);
        }

        private static PaddedString DecryptFileName(FileNameCipher cipher, string filePath, byte[] iv)
        {
            // The IV must be exactly one cipher block long. This also turns the empty array from a
            // missing IV file into a null result instead of a decrypt call.
            if (iv.Length != cipher.BlockSize) return null;

            string rawFileName = IO.GetFileName(filePath);

            // A long entry stores its encrypted name in the companion file, so that text is
            // decrypted instead of the entry's own name.
            if (!IsLongFileName(rawFileName)) return cipher.DecryptFileName(rawFileName, iv);

            string longFileNameFilePath = GetNameOfNameFileOfLongFileName(filePath);
            string nameFileName = Alphaleonis.Win32.Filesystem.File.ReadAllText(longFileNameFilePath);

            return cipher.DecryptFileName(nameFileName, iv);
        }

        /// <summary>
        /// Maps each stored encrypted name to the name of the ".name" file that holds it, for this
        /// folder's top level only.
        /// </summary>
        private static Dictionary<string, string> GetLongFileNamesInDirectory(string path)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            ZlpFileInfo[] nameFiles = IO.GetFiles(path, $"*{LONG_NAME_EXTENSION}", SearchOption.TopDirectoryOnly);

            foreach (ZlpFileInfo nameFile in nameFiles)
            {
                string encryptedName = Alphaleonis.Win32.Filesystem.File.ReadAllText(nameFile.FullName);
                // Two ".name" files with the same content make Add throw. That exception reaches
                // FixDirivFiles, which returns a failed Result.
                dictionary.Add(encryptedName, nameFile.Name);
            }

            return dictionary;
        }

        /// <summary>
        /// A case-insensitive substring test: ".LONGNAME." anywhere in the name matches.
        /// </summary>
        public static bool IsLongFileName(string fileName)
        {
            return fileName.ToLowerInvariant().Contains(LONG_NAME_INFIX);
        }

        /// <summary>
        /// The ending check ignores case, so "X.NAME" counts as a companion file.
        /// </summary>
        public static bool IsNameFileOfLongFileName(string fileName)
        {
            return fileName.EndsWith(LONG_NAME_EXTENSION, true, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends ".name" to the full path, so the companion sits beside its entry: "a.longname.b"
        /// pairs with "a.longname.b.name".
        /// </summary>
        public static string GetNameOfNameFileOfLongFileName(string filePath)
        {
            return filePath + LONG_NAME_EXTENSION;
        }
    }
}
