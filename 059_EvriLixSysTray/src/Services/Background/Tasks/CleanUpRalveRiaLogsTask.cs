/*
 * Deletes old RalveRia log files from a directory, always keeping the newest one. Each older log
 * is read from the top, looking for a line that carries the RalveRia version. Files whose version
 * is at or below 1.0.33 are deleted. After the pass, the settings flag that requests this cleanup
 * is cleared.
 */
using System;
using System.IO;
using System.Linq;
using EvriLix.Cloud;
using EvriLix.Core.Settings;
using EvriLix.SystemBase;
using ZetaLongPaths;

namespace EvriLix.SysTray.Services.Background.Tasks
{
    public static class CleanUpRalveRiaLogsTask
    {
        private const string RALVERIA_VERSION_DELIMITER = "Ralveria version: ";
        private const string REVISION_DELIMITER = ". Revision:";

        /// <summary>
        /// Together these form the inclusive threshold 1.0.33.
        /// </summary>
        private const int MAJOR_VERSION_THRESHOLD = 1;
        private const int MINOR_VERSION_THRESHOLD = 0;
        private const int BUILD_VERSION_THRESHOLD = 33;

        private const int LINES_TO_READ = 5;

        public static void Run(string path)
        {
            var dirInfo = IO.GetFiles(path);

            // Logs are ordered by creation time, newest first. Skip(1) spares the newest file
            // whatever its version.
            var oldLogsFileInfo = dirInfo.Where(x => x.Name.StartsWith(CloudConstants.RalveRiaLogFilePrefix))
                                         .OrderByDescending(x => x.CreationTime)
                                         .Skip(1); // skipping the latest one

            foreach (var fileInfo in oldLogsFileInfo)
            {
                if (ShouldDelete(fileInfo))
                {
                    IO.DeleteFile(fileInfo.FullName);
                }
            }

            // Cleared even when nothing was deleted, so this pass only runs again if the flag is
            // set anew.
            SettingsManager.SetShouldCleanUpLogs(false);
        }

        private static bool ShouldDelete(ZlpFileInfo fileInfo)
        {
            using var fileStream = IO.Open(fileInfo.FullName, FileMode.Open, FileAccess.Read);
            using var streamReader = new StreamReader(fileStream);
            {
                var lineCounter = 0;
                string? line;

                // The count is checked after the increment, so up to six lines are examined.
                // Reading stops early at end of file, and a null line returns false.
                do
                {
                    line = streamReader.ReadLine();
                    lineCounter++;

                    if (IsOldRalveRiaVersion(line))
                    {
                        return true;
                    }
                }
                while (lineCounter <= LINES_TO_READ && line != null);

                return false;
            }
        }

        private static bool IsOldRalveRiaVersion(string? versionLine)
        {
            if (versionLine == null)
            {
                return false;
            }

            // A line without the version delimiter splits into one part and is treated as not old.
            var split = versionLine.Split(new[] { RALVERIA_VERSION_DELIMITER }, StringSplitOptions.None);
            if (split.Length < 2)
            {
                return false;
            }

            var afterVersion = split[1];
            // For "Ralveria version: 1.0.33. Revision: x", the text before ". Revision:" is
            // "1.0.33".
            var revisionSplit = afterVersion.Split(new[] { REVISION_DELIMITER }, StringSplitOptions.None);

            // A version text that cannot be parsed keeps the file.
            if (!Version.TryParse(revisionSplit.First(), out var version))
            {
                return false;
            }

            // For example, 1.0.33 is deleted and 1.0.34 is kept. A two-part "1.0" parses with an
            // undefined build number, which compares below 33, so that file is deleted too.
            return version <= new Version(MAJOR_VERSION_THRESHOLD, MINOR_VERSION_THRESHOLD, BUILD_VERSION_THRESHOLD);
        }
    }
}
