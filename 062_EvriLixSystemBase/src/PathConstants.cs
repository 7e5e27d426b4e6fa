using System;

namespace EvriLix.SystemBase
{
    /// <summary>
    /// The folders that the programs keep their data and lockers in; the same paths as
    /// <c>EvriLix.Data.Defaults.Constants</c> names.
    /// </summary>
    public static class PathConstants
    {
        public const string LockersFolder = "Lockers";

        public static readonly string DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        public static readonly string DefaultLockerPath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvriLix", LockersFolder);
        public static readonly string DefaultCloudLockerPath = IO.PathCombine(DefaultLockerPath, "CloudLockers");
        public static readonly string SystemDrivePath = System.IO.Path.GetPathRoot(Environment.SystemDirectory) ?? string.Empty;
        public static readonly string DefaultRecycleBinPath = IO.PathCombine(SystemDrivePath, "$Recycle.Bin");
        public static readonly string WindowsDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        public static readonly string AppDataPath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvriLix");
        public static readonly string GlobalSettingsPath = IO.PathCombine(AppDataPath, "GlobalSettings.json");
        public static readonly string LockerVolumesPath = IO.PathCombine(AppDataPath, "Volumes");
        public static readonly string LogsPath = IO.PathCombine(AppDataPath, "logs");

        /// <summary>
        /// A format: <c>string.Format(MetadataPath, name)</c> gives AppDataPath\name.
        /// </summary>
        public static readonly string MetadataPath = IO.PathCombine(AppDataPath, "{0}");
    }
}
