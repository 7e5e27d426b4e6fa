/*
 * Repairs an encrypted locker container whose directory IV file is named "gocryptfs.diriv" instead
 * of "_locker.diriv". If only the wrong file exists, the IV files are renamed throughout the tree.
 * If both exist, each top-level entry name that decrypts only under the old IV is re-encrypted
 * under the correct IV, and the old IV file is then moved to a ".bak" backup. Short names are
 * renamed on disk. For long names, only the text inside the companion ".name" file is rewritten.
 * Every move goes through an exponential-backoff retry, and the outcome is reported as a Result
 * plus analytics events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Alphaleonis.Win32;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Functional;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Mounter.Helpers.Crypto;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using ZetaLongPaths;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace EvriLix.FileSystem.Mounter.Helpers
{
    public static class LockerDirivFilesHandler
    {
        /// <summary>
        /// These constants set the retry delay: it starts at 250 ms and doubles after each failed
        /// try. With 3 retries, the delays are 250 ms and then 500 ms before the third and final
        /// attempt.
        /// </summary>
        private const int BACK_OFF_BASE_MS = 250;
        private const int BACK_OFF_EXPONENT = 2;
        private const int MAX_RENAME_RETRIES = 3;
        /// <summary>
        /// This is the upper bound for the collision suffix loops. The suffix runs from 1 to 255;
        /// if every candidate is taken, the entry is left untouched.
        /// </summary>
        private const int MAX_RENAME_ATTEMPTS = 256;
        private const string DIRIV_EXTENSION = ".diriv";
        private static readonly string CorrectDirivFileName = "_locker.diriv";
        private static readonly string IncorrectDirivFileName = "gocryptfs.diriv";
        private const string CORRECT_DIRIV_NAME = "_locker";
        private const string INCORRECT_DIRIV_NAME = "gocryptfs";
        private const string CONFIG_FILE_NAME = "_locker.config";
        private const string NLSYNC_FILE_PREFIX = "._sync_";
        private const string LONG_NAME_EXTENSION = ".name";
        private const string LONG_NAME_INFIX = ".longname.";

        private static readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Nothing is changed when the root has no "gocryptfs.diriv". That case includes a
        /// container whose old file was already backed up to ".bak" by an earlier run, so calling
        /// this repeatedly is harmless.
        /// </summary>
        public static async Task<Result> FixDirivFiles(string encryptedLockerPath, byte[] volumeKeyBytes)
        {
            var correctDirivFile = IO.PathCombine(encryptedLockerPath, CorrectDirivFileName);
            var incorrectDirivFile = IO.PathCombine(encryptedLockerPath, IncorrectDirivFileName);

            var hasCorrectDirivFile = IO.FileExists(correctDirivFile);
            var hasIncorrectDirivFile = IO.FileExists(incorrectDirivFile);

            if (!hasIncorrectDirivFile)
            {
                return Result.Ok();
            }

            AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerMountMigration,
                AnalyticsAction.Migration_LockerContainer_ReMountStarted);
            try
            {
                // With only the old IV file present, names were encrypted with that IV's bytes, so
                // renaming the IV files is enough. With both files present, the names may be
                // encrypted under either IV and must be re-encrypted one by one.
                if (!hasCorrectDirivFile)
                {
                    _logger?.Warning("Incorrect DIRIV found in locker container, attempting fix.");
                    await RenameDirivFiles(encryptedLockerPath);
                }
                else
                {
                    _logger?.Warning("Multiple DIRIVs found in locker container, attempting fix.");
                    await ReEncryptLockerNames(encryptedLockerPath, volumeKeyBytes);
                }

                _logger?.Info("Locker container DIRIVs have been fixed.");

                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerMountMigration,
                AnalyticsAction.Migration_LockerContainer_ReMountSucceeded);

                return Result.Ok();
            }
            catch (CryptographicException e)
            {
                _logger?.Error("Error while fixing wrong locker file names.", e);

                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerMountMigration,
                AnalyticsAction.Migration_LockerContainer_ReMountFailed);

                return Result.Fail<CryptographicException>(Strings.LockerDirivFixErrorSingle, e);
            }
            catch (Exception e)
            {
                _logger?.Error("Error while fixing wrong locker file names.", e);

                AnalyticsTriggers.FireEvent(AnalyticsCategory.LockerMountMigration,
                AnalyticsAction.Migration_LockerContainer_ReMountFailed);

                return Result.Fail(string.Format(Strings.LockerDirivFixErrorWithString, e.Message));
            }
        }

        /// <summary>
        /// Folders are fixed before files, and the old IV file is backed up last. The order matters
        /// because both fix steps read "gocryptfs.diriv" to decrypt old names, and the backup
        /// removes it from under that name. The cipher is disposed when the block ends.
        /// </summary>
        private static async Task ReEncryptLockerNames(string encryptedLockerPath, byte[] volumeKeyBytes)
        {
            using (var cipher = new FileNameCipher(volumeKeyBytes))
            {
                await FixLockerFolderNames(encryptedLockerPath, cipher);

                await FixLockerFileNames(encryptedLockerPath, cipher);

                // Rename incorrect gocryptfs.diriv to gocryptfs.diriv.bak
                var incorrectDirivPath = IO.PathCombine(encryptedLockerPath, IncorrectDirivFileName);
                await TryMoveFile(incorrectDirivPath, incorrectDirivPath + ".bak");
            }
        }

        /// <summary>
        /// This returns true only when every top-level ".diriv" file is named exactly "gocryptfs",
        /// using a case-sensitive comparison. It also returns true when there are none at all,
        /// because All is true on an empty sequence.
        /// </summary>
        static bool IsUpdateRequired(string encryptedLockerPath)
        {
            var dirivFiles = IO.GetFiles(encryptedLockerPath, $"*{DIRIV_EXTENSION}", SearchOption.TopDirectoryOnly);

            return dirivFiles.All(df => df.NameWithoutExtension.Equals(INCORRECT_DIRIV_NAME));
        }

        /// <summary>
        /// Each "gocryptfs.diriv" found anywhere under the path is moved to "_locker.diriv" in its
        /// own directory. The check beforehand looks only at the top level, so a folder that
        /// already has a "_locker.diriv" at its top level is skipped entirely.
        /// </summary>
        private static async Task RenameDirivFiles(string path)
        {
            if (!IsUpdateRequired(path))
            {
                // Already using "_locker.diriv"
                _logger?.Debug(path + " does not need diriv fix.");
                return;
            }

            _logger.Debug("Fixing dirivs in " + path);

            var dirivFiles = IO.GetFiles(path, $"{INCORRECT_DIRIV_NAME}{DIRIV_EXTENSION}", SearchOption.AllDirectories);

            foreach (var dirivFile in dirivFiles)
            {
                await TryMoveFile(dirivFile.FullName, IO.PathCombine(dirivFile.DirectoryName, $"{CORRECT_DIRIV_NAME}{DIRIV_EXTENSION}"));
            }
        }

        /// <summary>
        /// Only the container's direct subfolders are examined. A folder whose name already
        /// decrypts under the correct IV is kept. A folder that decrypts under neither IV is logged
        /// and left alone. Only a folder that decrypts solely under the old IV is renamed.
        /// </summary>
        private static async Task FixLockerFolderNames(string path, FileNameCipher cipher)
        {
            var correctDiriv = GetCorrectDirivBytes(path);
            var incorrectDiriv = GetIncorrectDirivBytes(path);

            var directories = IO.GetDirectories(path, "*", SearchOption.TopDirectoryOnly);

            foreach (var directory in directories)
            {
                var dirName = directory.Name;
                if (IsIgnoredFile(dirName))
                {
                    continue;
                }

                _logger?.Debug($"Processing folder {dirName}...");

                var decryptedName = DecryptFileName(cipher, directory.FullName, correctDiriv);
                if (decryptedName != null)
                {
                    _logger?.Debug($"Decrypted correct name, moving on.");
                    continue;
                }

                decryptedName = DecryptFileName(cipher, directory.FullName, incorrectDiriv);
                if (decryptedName == null)
                {
                    _logger?.Info($"Unable to decrypt name: {dirName}");
                    continue;
                }

                await RenameFolder(cipher, directory, decryptedName, correctDiriv);
            }
        }

        /// <summary>
        /// This follows the same three-way decision as the folder pass but for top-level files.
        /// ".name" files, IV files, the config file and sync files are skipped by the ignore check,
        /// so each long name is handled once, through its base entry.
        /// </summary>
        private static async Task FixLockerFileNames(string path, FileNameCipher cipher)
        {
            var correctDiriv = GetCorrectDirivBytes(path);
            var incorrectDiriv = GetIncorrectDirivBytes(path);

            var files = IO.GetFiles(path, "*", SearchOption.TopDirectoryOnly);

            foreach (var file in files)
            {
                var fileName = file.Name;
                if (IsIgnoredFile(fileName))
                {
                    _logger?.Debug("Ignoring file " + fileName);
                    continue;
                }

                _logger?.Debug("Processing file " + fileName);

                var decryptedName = DecryptFileName(cipher, file.FullName, correctDiriv);
                if (decryptedName != null)
                {
                    _logger?.Debug("Decrypted correct name, moving on.");
                    continue;
                }

                decryptedName = DecryptFileName(cipher, file.FullName, incorrectDiriv);
                if (decryptedName == null)
                {
                    _logger?.Debug("Unable to decrypt name: " + fileName);
                    continue;
                }

                await RenameFile(cipher, file, decryptedName, correctDiriv);
            }
        }

        /// <summary>
        /// A long file keeps its on-disk name; only the encrypted name stored in its ".name"
        /// companion is replaced. A short file is actually moved to the newly encrypted name.
        /// </summary>
        private static async Task RenameFile(FileNameCipher cipher, ZlpFileInfo file, PaddedString decryptedName, byte[] iv)
        {
            if (!IsLongFileName(file.Name))
            {
                await TryRenameShortFile(cipher, file, decryptedName, iv);
                return;
            }

            var nameFile = GetNameOfNameFileOfLongFileName(file.FullName);
            TryRenameLongFileName(cipher, nameFile, decryptedName, iv);
        }

        private static async Task RenameFolder(FileNameCipher cipher, ZlpDirectoryInfo directory, PaddedString decryptedName, byte[] iv)
        {
            // The folder's own IV files are renamed first, so its contents use "_locker.diriv"
            // from then on, before the folder itself gets its new encrypted name.
            await RenameDirivFiles(directory.FullName);

            if (!IsLongFileName(directory.Name))
            {
                await TryRenameShortFolder(cipher, directory, decryptedName, iv);
                return;
            }

            var nameFile = GetNameOfNameFileOfLongFileName(directory.FullName);
            TryRenameLongFileName(cipher, nameFile, decryptedName, iv);
        }

        /// <summary>
        /// If the re-encrypted name already exists, a counter is inserted before the extension and
        /// encrypted again until a free name is found. For example, "report.txt" becomes "report
        /// (1).txt", then "report (2).txt", and so on.
        /// </summary>
        private static async Task TryRenameShortFile(FileNameCipher cipher, ZlpFileInfo file, PaddedString decryptedName, byte[] iv)
        {
            var encryptedName = cipher.EncryptFileName(decryptedName, iv);
            var newPath = IO.PathCombine(file.DirectoryName, encryptedName);
            if (File.Exists(newPath))
            {
                var nameWithoutExtension = IO.GetFileNameWithoutExtension(decryptedName.Name);
                var extension = IO.GetExtension(decryptedName.Name);

                for (int i = 1; i < MAX_RENAME_ATTEMPTS; i++)
                {
                    var newDecryptedName = $"{nameWithoutExtension} ({i}){extension}";
                    encryptedName = cipher.EncryptFileName(new PaddedString(newDecryptedName), iv);
                    newPath = IO.PathCombine(file.DirectoryName, encryptedName);
                    if (!File.Exists(newPath))
                    {
                        _logger?.Debug($"Renaming file {file.Name} to {encryptedName}");
                        await TryMoveFile(file, newPath);
                        break;
                    }
                }
            }
            else
            {
                _logger?.Debug($"Renaming file {file.Name} to {encryptedName}");
                await TryMoveFile(file, newPath);
            }
        }

        /// <summary>
        /// Folders get the counter appended to the whole decrypted name with no extension split, so
        /// "Photos" becomes "Photos (1)".
        /// </summary>
        private static async Task TryRenameShortFolder(FileNameCipher cipher, ZlpDirectoryInfo directory, PaddedString decryptedName, byte[] iv)
        {
            var encryptedName = cipher.EncryptFileName(decryptedName, iv);
            var newPath = IO.PathCombine(directory.Parent.FullName, encryptedName);
            if (Directory.Exists(newPath))
            {
                var nameWithoutExtension = decryptedName.Name;

                for (int i = 1; i < MAX_RENAME_ATTEMPTS; i++)
                {
                    var newDecryptedName = $"{nameWithoutExtension} ({i})";
                    encryptedName = cipher.EncryptFileName(new PaddedString(newDecryptedName), iv);
                    newPath = IO.PathCombine(directory.Parent.FullName, encryptedName);
                    if (!Directory.Exists(newPath))
                    {
                        _logger?.Debug($"Renaming file {directory.Name} to {encryptedName}");
                        await TryMoveFolder(directory, newPath);
                        break;
                    }
                }
            }
            else
            {
                _logger?.Debug($"Renaming folder {directory.Name} to {encryptedName}");
                await TryMoveFolder(directory, newPath);
            }
        }

        /// <summary>
        /// Collisions are detected by comparing encrypted names against the contents of every
        /// ".name" file in the same directory, not against on-disk names. A clash adds a counter
        /// without parentheses: "report.txt" becomes "report 1.txt". The new encrypted name is
        /// written into the ".name" file, which replaces its previous text.
        /// </summary>
        private static void TryRenameLongFileName(FileNameCipher cipher, string nameFile, PaddedString decryptedName, byte[] iv)
        {
            // Check if the correctly encrypted name already exists
            var nameFileNames = GetLongFileNamesInDirectory(IO.GetDirectoryName(nameFile));
            var encryptedName = cipher.EncryptFileName(decryptedName, iv);

            if (!nameFileNames.ContainsKey(encryptedName))
            {
                _logger?.Debug($"Renaming long name {nameFileNames} to {encryptedName} in {nameFile}");
                File.WriteAllText(nameFile, encryptedName);
                return;
            }

            // Append a number to the name while it exists
            var nameWithoutExtension = IO.GetFileNameWithoutExtension(decryptedName.Name);
            var extension = IO.GetExtension(decryptedName.Name);
            for (int i = 1; i < MAX_RENAME_ATTEMPTS; i++)
            {
                var newDecryptedName = $"{nameWithoutExtension} {i}{extension}";
                var encryptedNewName = cipher.EncryptFileName(new PaddedString(newDecryptedName), iv);
                if (!nameFileNames.ContainsKey(encryptedNewName))
                {
                    _logger?.Debug($"Renaming long name {nameFileNames} to {encryptedName} in {nameFile}");
                    File.WriteAllText(nameFile, encryptedNewName);
                    break;
                }
            }
        }


        private static Task TryMoveFile(string filePath, string newPath) =>
            CallWithRetry(() => IO.MoveFile(filePath, newPath), MAX_RENAME_RETRIES);

        private static Task TryMoveFile(ZlpFileInfo file, string newPath) =>
            CallWithRetry(() => file.MoveTo(newPath, false), MAX_RENAME_RETRIES);

        private static Task TryMoveFolder(ZlpDirectoryInfo directory, string newPath) =>
            CallWithRetry(() => directory.MoveTo(newPath), MAX_RENAME_RETRIES);

        /// <summary>
        /// The action is attempted at most maxRetries times. Only Win32Exception triggers a retry;
        /// after the last failed attempt it is rethrown. Any other exception propagates immediately
        /// without a delay. A successful attempt breaks out before the wait, so success costs no
        /// delay.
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
                    action();
                    break;
                }
                catch (System.ComponentModel.Win32Exception exception)
                {
                    if (numTries >= maxRetries)
                    {
                        _logger?.Error($"Retry count exceeded: {numTries}");
                        throw;
                    }

                    _logger?.Warning($"{exception.Message}\r\nRetrying {numTries}...");
                }

                // The wait is reached only after a failed attempt, and each wait doubles the next
                // one.
                await Task.Delay(backOff);
                backOff *= BACK_OFF_EXPONENT;
            } while (numTries < maxRetries);
        }

        private static bool IsIgnoredFile(string fileName)
        {
            return IsNameFileOfLongFileName(fileName) // Ignore name files (e.g.'somespaceatthehead.longname.jzr3uB4tEg26SgxaJMyGhE7EEz19PFnUPp2rluZlqME=.name', 'gocryptfs.longname.7tOSCM2WIaxPDi5-ibc1oN-qrT4=.bname', '_nlsync_.b*', 'ZkJL3Sibz7HB4LpO6Y20OA==.name')
                || fileName.Equals(CorrectDirivFileName, StringComparison.InvariantCultureIgnoreCase) // Ignore _locker.diriv
                || fileName.Equals(IncorrectDirivFileName, StringComparison.InvariantCultureIgnoreCase) // Ignore gocryptfs.diriv
                || fileName.Equals(CONFIG_FILE_NAME, StringComparison.InvariantCultureIgnoreCase) // Ignore the locker config file (_locker.config)
                || fileName.StartsWith(NLSYNC_FILE_PREFIX, StringComparison.InvariantCultureIgnoreCase); // Ignore EvriLix sync files
        }

        /// <summary>
        /// A missing IV file yields an empty array. DecryptFileName then rejects it on length, so
        /// that IV is never tried.
        /// </summary>
        private static byte[] GetCorrectDirivBytes(string path)
        {
            var correctDirivPath = IO.PathCombine(path, CorrectDirivFileName);

            return IO.FileExists(correctDirivPath)
                ? File.ReadAllBytes(correctDirivPath)
                : Array.Empty<byte>();
        }

        private static byte[] GetIncorrectDirivBytes(string path)
        {
            var incorrectDirivPath = IO.PathCombine(path, IncorrectDirivFileName);

            return IO.FileExists(incorrectDirivPath)
                ? File.ReadAllBytes(incorrectDirivPath)
                : Array.Empty<byte>();
        }

        /// <summary>
        /// The IV must be exactly one cipher block long, otherwise null is returned without
        /// decrypting. A null result from the cipher is treated by the callers as "not encrypted
        /// with this IV". For a long name, the ciphertext is read from the ".name" file beside the
        /// entry rather than taken from the entry's own name.
        /// </summary>
        private static PaddedString DecryptFileName(FileNameCipher cipher, string filePath, byte[] iv)
        {
            if (iv.Length != cipher.BlockSize)
            {
                // Data is not readable correctly if iv size is incorrect
                return null;
            }

            var fileName = IO.GetFileName(filePath);

            if (!IsLongFileName(fileName))
            {
                return cipher.DecryptFileName(fileName, iv);
            }

            var longNamePath = GetNameOfNameFileOfLongFileName(filePath);
            var longNameInside = File.ReadAllText(longNamePath);

            return cipher.DecryptFileName(longNameInside, iv);
        }

        /// <summary>
        /// The dictionary maps each ".name" file's content (an encrypted name) to that file's name.
        /// Add throws if two ".name" files in the directory hold identical text.
        /// </summary>
        private static Dictionary<string, string> GetLongFileNamesInDirectory(string path)
        {
            var nameFileNames = new Dictionary<string, string>();

            ZlpFileInfo[] longNameFiles = IO.GetFiles(path, $"*{LONG_NAME_EXTENSION}", SearchOption.TopDirectoryOnly);
            foreach (var longNameFile in longNameFiles)
            {
                var longName = File.ReadAllText(longNameFile.FullName);
                nameFileNames.Add(longName, longNameFile.Name);
            }

            return nameFileNames;
        }

        /// <summary>
        /// The ".longname." marker is matched case-insensitively anywhere in the name, which is how
        /// long entries are told apart from short ones.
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
        /// The companion file path is the entry's full path with ".name" appended. For example,
        /// "x.longname.abc" maps to "x.longname.abc.name".
        /// </summary>
        public static string GetNameOfNameFileOfLongFileName(string filePath)
        {
            return $"{filePath}{LONG_NAME_EXTENSION}";
        }
    }
}
