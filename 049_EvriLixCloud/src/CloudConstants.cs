/*
 * Holds the file locations and names used to run and log the cloud sync command-line tool. The
 * executable path is built from the application's base directory on first read and then cached.
 * The log paths are fixed when the type is first initialized, sit under the app data logs folder,
 * and carry a {0} placeholder for string.Format.
 */
using EvriLix.Core.Functional;
using EvriLix.SystemBase;
using static EvriLix.SystemBase.IO;

using IOFile = System.IO.File;


namespace EvriLix.Cloud
{
    public static class CloudConstants
    {
        private static string _nlCloudCliExecutablePath;

        public static string NLCloudCliExecutablePath
        {
            get
            {
                // The path is rebuilt whenever the cached value is null or blank, so it reflects
                // ApplicationSettings.BaseDirectory as it was at the first read that found the
                // cache empty.
                if (string.IsNullOrWhiteSpace(_nlCloudCliExecutablePath))
                {
                    _nlCloudCliExecutablePath = PathCombine(ApplicationSettings.BaseDirectory, "NLSync", "nlsync.exe");
                }

                return _nlCloudCliExecutablePath;
            }
        }

#pragma warning disable S1075
        public static readonly string NLCloudCliDebugOutputPath = PathCombine(
            PathConstants.AppDataPath, "logs", "NlSyncOutput-{0}.log");
#pragma warning restore S1075

        /// <summary>
        /// Must stay declared above RalveRiaLogOutputPath, because static initializers run in
        /// textual order; if it were declared later, it would still be null when that path is
        /// combined.
        /// </summary>
        public static readonly string RalveRiaLogOutputDirectory = PathCombine(PathConstants.AppDataPath, "logs");

        public static readonly string RalveRiaLogFilePrefix = "RalveRiaOutput-";

#pragma warning disable S1075
        /// <summary>
        /// Uses the same prefix as RalveRiaLogFilePrefix, so the log files can be found by listing
        /// the directory for that prefix.
        /// </summary>
        public static readonly string RalveRiaLogOutputPath = PathCombine(
            RalveRiaLogOutputDirectory, RalveRiaLogFilePrefix + "{0}.log");
#pragma warning restore S1075

        public static readonly string NLSyncExecutableName = "nlsync";
    }
}
