using System;
using System.IO;
using System.Reflection;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Functional
{
    /// <summary>
    /// What a program knows of itself once its start has called <see cref="Initialize"/>: its
    /// assembly, version, where it runs from and where the other program of the pair lies.
    /// </summary>
    public static class ApplicationSettings
    {
        private const string MainAppFileName = "EvriLix.exe";
        private const string SysTrayAppFileName = "EvriLix.SysTray.exe";

        public static Assembly EntryAssembly { get; private set; }

        public static Version AssemblyVersion { get; private set; }

        /// <summary>
        /// The path of the program's own executable.
        /// </summary>
        public static string ExecutablePath { get; private set; }

        public static string AssemblyPath { get; private set; }

        public static string BaseDirectory { get; private set; }

        public static AppType AppType { get; private set; }

        public static string MainAppPath => Path.Combine(BaseDirectory ?? string.Empty, MainAppFileName);

        public static string SysTrayAppPath => Path.Combine(BaseDirectory ?? string.Empty, SysTrayAppFileName);

        public static string OSVersionString => Environment.OSVersion.VersionString;

        public static void Initialize(Assembly entryAssembly, string executablePath, string baseDirectory, AppType appType)
        {
            EntryAssembly = entryAssembly;
            AssemblyVersion = entryAssembly.GetName().Version;
            AssemblyPath = entryAssembly.Location;
            ExecutablePath = executablePath;
            BaseDirectory = baseDirectory;
            AppType = appType;
        }

        /// <summary>
        /// The version as the crash and analytics reports carry it: major.minor.build.
        /// </summary>
        public static string GetAppVersionForMonitoring() => AssemblyVersion?.ToString(3) ?? string.Empty;
    }
}
