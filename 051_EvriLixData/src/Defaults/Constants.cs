using EvriLix.Core.Enums;
using EvriLix.Data.Enums;
using EvriLix.Data.Extensions;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.Data.Contracts;
using EvriLix.SharedLib;
using EvriLix.SystemBase;
using EvriLix.Core.Functional;
using System;
using System.Collections.Generic;

namespace EvriLix.Data.Defaults
{
    public static class Constants
    {
        public const string LockerExtension = ".locker";

        internal const string RELEASE_NOTES = "EVRILIX_RELEASE_NOTES";
        /// <summary>
        /// An empty array, not null, so callers can enumerate it when no release notes are
        /// configured.
        /// </summary>
        internal static readonly String[] RELEASE_NOTES_DEFAULT = new String[0];

        public const string AUTHORIZATION_TIMESTAMP = "X-Authorization-Timestamp";

        public static readonly TimeSpan TimeoutTime = TimeSpan.FromSeconds(30);
        public static readonly TimeSpan ShortTimeoutTime = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan VeryShortTimeoutTime = TimeSpan.FromMilliseconds(100);
        public static readonly TimeSpan LongTimeoutTime = TimeSpan.FromSeconds(60);
        public static readonly TimeSpan CommunicationTimeout = TimeSpan.FromSeconds(10);

        public static readonly TimeSpan LockSpinRotationTime = TimeSpan.FromMilliseconds(200);
        public static readonly TimeSpan BlockSeparationTime = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Derived rather than fixed so it stays in step with its parts: 200 ms spin plus 300 ms
        /// separation gives 500 ms. Changing either part changes this total.
        /// </summary>
        public static readonly TimeSpan MpUnlockAnimationTime = LockSpinRotationTime + BlockSeparationTime;

        public static readonly TimeSpan RightSidebarIconRefreshTime = TimeSpan.FromMilliseconds(100);
        public static readonly TimeSpan QueueProcessThreadSnoozeTime = TimeSpan.FromMilliseconds(100);

        public static readonly TimeSpan OperationQueueSnoozeTime = TimeSpan.FromMilliseconds(250);
        public static readonly TimeSpan ImageCacheLifetime = TimeSpan.FromMinutes(5);

        public static readonly TimeSpan DeleteLockerAttemptDelay = TimeSpan.FromMilliseconds(500);
        public static readonly TimeSpan LockedLockerUnmountAttemptDelay = TimeSpan.FromSeconds(5);
        public static readonly TimeSpan CacheLifeTime = TimeSpan.FromMinutes(5);

        public const string DefaultAppVersion = "1.0.0.0";
        public const string SYSTRAY_STARTUP_ARGUMENT = "--systray";
        public const string LOCKER_SOURCE_ARGUMENT = "--source";
        public const string RESET_MP_ARGUMENT = "--reset";

        /// <summary>
        /// In milliseconds: 10000 equals 10 s, the same as ShortTimeoutTime and
        /// CommunicationTimeout.
        /// </summary>
        public static readonly int ReadWriteTimeOutMs = 10000;

        public const int AutoLockDefaultMinutes = 15;
        /// <summary>
        /// This bare integer has no unit attached to it, unlike the TimeSpan timeouts in this
        /// class.
        /// </summary>
        internal const int FIREBASE_TIMEOUT = 5;

        public const int UnmountDelay = 2;
        public const int SecretLength = 64;
        public const int RecoveryKeyLength = 25;
        public const int ValidPasswordLength = 8;
        public const int ValidMasterPasswordLength = 6;
        public const int VolumeKeyLength = 32;
        public const int LoginVerifierLength = 64;
        public const int GeneratedNameLength = 10;
        public const int MaxLockerNameLength = 100;
        public const int MaxUserIdLength = 7;

        /// <summary>
        /// The file limit is 254 and the folder limit is 248. Folders get the smaller limit so that
        /// names created inside them still fit.
        /// </summary>
        public const int MaxFileNameLength = 254;
        public const int MaxFolderNameLength = 248;

        /// <summary>
        /// This is 20 characters below MaxFileSystemPath (260), which leaves room to append names
        /// beneath a mount point within the classic Windows path limit.
        /// </summary>
        public const int MaxMountPointPath = 240;
        public const int MaxFileSystemPath = 260;
        public const int MINIMIZED_WINDOW_WIDTH = 400;
        public const int MINIMIZED_WINDOW_HEIGHT = 200;

        public const int HostedMpEntryBoxWidth = 500;
        public const int HostedMpEntryBoxHeight = 350;
        public static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1);

        public const int ContainerConfigVersion = 3;
        /// <summary>
        /// This sits below ContainerConfigVersion (2 against 3). It marks the newest config version
        /// that still goes through the reconcile step, so the two values are meant to differ.
        /// </summary>
        public const int LastReconcileConfigVersion = 2;
        private static string _nlCloudCliExecutablePath;
        /// <summary>
        /// Built lazily on first read, so it is resolved against ApplicationSettings.BaseDirectory
        /// at that moment rather than during the static initialisation of this class. After the
        /// first non-blank result it is cached and never recomputed.
        /// </summary>
        public static string NLCloudCliExecutablePath {
            get {
                // A null, empty or whitespace-only cached value counts as unset, so the path is
                // rebuilt on the next read until a non-blank one is stored.
                if (string.IsNullOrWhiteSpace(_nlCloudCliExecutablePath)) {
                    _nlCloudCliExecutablePath = IO.PathCombine(
                        ApplicationSettings.BaseDirectory,
                        "NLSync",
                        "nlsync.exe"
                    );
                }
                return _nlCloudCliExecutablePath;
            }
        }
        public const string CloudContainerVersion = "3.0.0";
        /// <summary>
        /// Lists every container config version that can be read. ContainerConfigVersion must be
        /// one of these values, and it is currently the highest, 3.
        /// </summary>
        public static readonly int[] AvailableContainerConfigVersions = { 1, 2, 3 };

        public const int CryptoConfigVersion = 1;
        public const string UserKeychainVersion = "1.2.0";

        public const string LockerConfigurationFileName = "_locker.config";
        public const string LockerDirIVFileName = "_locker.diriv";
        public const string LockerDesktopIniFileName = "desktop.ini";
        public const string LockerIconFileName = "locker.ico";
        public const string GetLockerUrlFileName = "Get EvriLix.url";

        public const string LockerEncryptedFolderName = "encrypted";
        public const string StartUpProfileFileName = "Startup.Profile";
        public const string MooseLibDbFileName = "analyticsDb.sqlite";

        /// <summary>
        /// This is static but not readonly or const, so any code can reassign it at run time. It is
        /// in milliseconds, so 4000 means 4 seconds.
        /// </summary>
        public static int FILE_WATCHER_CACHE_EXPIRATION = 4000;

        public static readonly String DocumentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        public static readonly String DesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        /// <summary>
        /// Personal is the Documents folder. DefaultCloudLockerPath is nested inside this
        /// directory, so cloud lockers sit beneath the local lockers folder.
        /// </summary>
        public static readonly String DefaultLockerPath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvriLix", "Lockers");
        public static readonly String DefaultCloudLockerPath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EvriLix", "Lockers", "CloudLockers");
        public static readonly String DownloadsPath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        public static readonly String DefaultOneDrivePath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "OneDrive");
        public static readonly String DefaultDropboxPath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Dropbox");
        /// <summary>
        /// Uses the root of the system directory's drive, so on a system installed to C: this gives
        /// C:\$Recycle.Bin. It reflects where Windows is installed, not the user's profile.
        /// </summary>
        public static readonly String DefaultRecycleBinPath = IO.PathCombine(System.IO.Path.GetPathRoot(Environment.SystemDirectory) ?? string.Empty, "$Recycle.Bin");
        public static readonly String SystemDrivePath = System.IO.Path.GetPathRoot(Environment.SystemDirectory);
        public static readonly String WindowsDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        public static readonly String AppDataPath = IO.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvriLix");
        public static readonly String GlobalSettingsPath = IO.PathCombine(AppDataPath, "GlobalSettings.json");
        public static readonly String LockerVolumesPath = IO.PathCombine(AppDataPath, "Volumes");
        public const String MountFolder = "Volumes";

        public static readonly String LogsPath = IO.PathCombine(AppDataPath, "logs");
        /// <summary>
        /// Same file-name pattern as the tail of SystrayLogPath. If one changes, the other must
        /// change too, or the two will name different files.
        /// </summary>
        public const String SystrayLogName = "systray-${shortdate}.log";
        /// <summary>
        /// "${shortdate}" is a layout token left for the logging library to expand into the current
        /// date. The file name therefore changes each day, and this path is never a literal file
        /// name on disk.
        /// </summary>
        public static readonly String CloudLogPath = IO.PathCombine(LogsPath, "cloud-${shortdate}.log");
        public static readonly String AppLogPath = IO.PathCombine(LogsPath, "app-${shortdate}.log");
        public static readonly String SystrayLogPath = IO.PathCombine(LogsPath, "systray-${shortdate}.log");
        /// <summary>
        /// A composite-format template: string.Format with a folder name yields
        /// AppDataPath\&lt;name&gt;. Here "{0}" is a literal path segment until it is formatted.
        /// </summary>
        public static readonly string MetadataPath = IO.PathCombine(AppDataPath, "{0}");

        public const string TermsOfServiceURL = "https://vendor.example/terms-of-service";
        public const string PrivacyPolicyURL = "https://vendor.example/privacy-policy";
        public const string HelpURL = "https://my.vendor-account.example/reset-password/";
        public const string AppUrl = "https://vendor.example/";
        
        public const string PremiumUpgradeUrl = "https://vendor.example/plans/?utm_source=win&utm_medium=app&utm_campaign=evrilix_need_more_cloud_storage&utm_id=premium";
        public const string FreemiumUpgradeUrl = "https://vendor.example/plans/?utm_source=win&utm_medium=app&utm_campaign=evrilix_need_more_cloud_storage&utm_id=free";
        public const string BusinessUpgradeUrl = "https://support.vendor.example/hc/en-us/articles/4419791409297-Storage-for-organization-users?utm_source=win&utm_medium=app&utm_campaign=evrilix_need_more_cloud_storage&utm_id=business";

        public const string HelpCenterUrl = "https://support.vendor.example/";
        public const string SupportUrlWithDescription = "https://support.vendor.example/hc/en-us/requests/new?nl_description={0}&utm_medium=app&utm_source=win";
        public const string EvriLixAPI = "https://api.vendor.example/";
        public const string AnalyticsAPI = "https://applytics.vendor.example/appevent";
        internal const string FIREBASE_AUTH_URL = "https://www.googleapis.com/auth/firebase.remoteconfig";
        internal const string FIREBASE_REMOTE_CONFIG_URL = "https://firebaseremoteconfig.googleapis.com/v1/projects/YOUR_FIREBASE_PROJECT_ID/remoteConfig";
        
        public const string UpdateUrl = "https://downloads.vendor-cdn.example/apps/windows/meta/EvriLix/latest/update.xml";
        internal const string USE_ALT_UPDATER = "USE_ALT_UPDATER";
        internal const bool USE_ALT_UPDATER_DEFAULT = false;
        public static readonly TimeSpan UpdaterInitialCheckDelay = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan UpdaterDelayBetweenChecks = TimeSpan.FromHours(24);
        public static readonly TimeSpan QuotaUpdateTime = TimeSpan.FromSeconds(15);
        public static readonly TimeSpan ForceUpdaterTimeoutTime = TimeSpan.FromMinutes(10);
        public static readonly TimeSpan FeatureConfigRefreshTime = TimeSpan.FromMinutes(5);

        public const string AdminPanelUrl = "https://cloud.vendor.example/admin";
        public const string CloudEvriLixUrl = "https://cloud.vendor.example/";
        public const string AppDownloadUrl = "https://vendor.example/download/windows/";
        public const string FeatureConfigUrl = "https://downloads.vendor-cdn.example/apps/windows/EvriLix/FeatureConfigs/{0}";
        public const string WebCloudUrl = "https://cloud.vendor.example";

        public static readonly string[] ResiliencyUrls = new string[]
        {
            "https://downloads.vendor-cdn.example",
            "https://downloads.mirror-one.example",
            "https://downloads.mirror-two.example",
            "https://downloads.mirror-three.example",
            "https://downloads.mirror-four.example"
        };

        public const string BUSINESS_TERMS_OF_SERVICE_URL = "https://my.vendor-account.example/legal/terms-of-service/";
        public const string BUSINESS_PRIVACY_POLICY_URL = "https://my.vendor-account.example/legal/privacy-policy/";

        public const string CalvoTraLoginRedirectUri = "https://auth.vendor.example/product/evrilix/login/success?return=1&redirect_upon_open=1";
        public const string CalvoTraSignUpRedirectUri = "http://auth.vendor.example/product/evrilix/signup/success?return=1&redirect_upon_open=1";
        public const string CalvoTraFailRedirectUri = "https://auth.vendor.example/product/evrilix/login/error?return=1&redirect_upon_open=1";
        public const string CalvoTraSettingsPageDefaultUrl = "https://my.vendor-account.example/account-settings/account-security/?utm_source=evrilix_windows&utm_medium=app&utm_campaign=evrilix_windows_MFA_settings";
        public const string CalvoTraRedirectUriPrefix = "evrilix://login";
        public const string CalvoTraMfaRedirectUriPrefix = "evrilix://mfa_finished";
        public const string CalvoTraUcpRedirectUrlField = "redirect_uri";
        public const string CalvoTraUcpTrustedPassTokenField = "trusted_pass_token";
        public const string CalvoTraUcpOwnerIdField = "owner_id";

        public static readonly TimeSpan FeedbackFormThanksAutoCloseDelay = TimeSpan.FromSeconds(6);

        public const string IntroLockerName = "Intro";
        public const string OnboardingLockerName = "Personal";
        public const string OnboardingLockerGuideName = "Quick Start Guide.pdf";
        public const string OnboardingLockerGuideVideoName = "Welcome.mp4";
        public const string IsOnboardingPassedStorageKey = "is_onboarding_passed";
        public const string IsOnboardingTipsAllowedStorageKey = "is_welcome_screen_passed";
        public const string ViewedOnboardingTipStorageKey = "viewed_onboarding_tips";

        internal const string ONBOARDING_ITEMS = "ONBOARDING_ITEMS";
        internal const string ACKNOWLEDGMENTS = "ACKNOWLEDGMENTS";
        /// <summary>
        /// Tips are shown in ascending Sort order. The first two entries share Sort 0 and the same
        /// PopupName but use different AppVersion values and ElementNames, so each app version
        /// anchors the tip to a different element. The last two entries set no Sort and fall back
        /// to the property's default. ViewName may list several views separated by '|'.
        /// </summary>
        internal static readonly List<OnboardingItem> ONBOARDING_ITEMS_DEFAULT = new List<OnboardingItem>
                    {
                        new OnboardingItem
                        {
                            // The Title and Description text is used exactly as written, and the
                            // embedded "\n" characters set the line breaks inside the popup.
                            // Editing the text can change the popup's size and its position
                            // relative to its anchor.
                            Title = "Your lockers",
                            Description = "Lockers are secure folders that hold your\nencrypted files. Adding an item to a\nlocker encrypts it automatically.",
                            ViewName = "FileExplorer",
                            ElementName = "lockersList",
                            AppVersion = "2.0",
                            PopupPlacement = PlacementEnum.BottomLeft,
                            Sort = 0,
                            PopupName = "yourLockers",
                            Visibility = OnboardingItemVisibilityEnum.Both
                        },
                        new OnboardingItem
                        {
                            Title = "Your lockers",
                            Description = "Lockers are secure folders that hold your\nencrypted files. Adding an item to a\nlocker encrypts it automatically.",
                            ViewName = "FileExplorer",
                            ElementName = "OnThisPc",
                            AppVersion = "2.1",
                            PopupPlacement = PlacementEnum.BottomLeft,
                            Sort = 0,
                            PopupName = "yourLockers",
                            Visibility = OnboardingItemVisibilityEnum.Both
                        },
                        new OnboardingItem
                        {
                            Title = "EvriLix Cloud",
                            Description = "Lockers that are created in the EvriLix Cloud\nautomatically sync between your devices.",
                            ViewName = "FileExplorer",
                            ElementName = "EvriLixCloud",
                            AppVersion = "2.1",
                            PopupPlacement = PlacementEnum.BottomLeft,
                            Sort = 1,
                            PopupName = "evriLixCloud",
                            Visibility = OnboardingItemVisibilityEnum.Both
                        },
                        new OnboardingItem
                        {
                            Title = "Open, edit and save",
                            Description = "Work with your encrypted files right here,\nin your locker – just like you would\nnormally do. There’s no need to decrypt and\nencrypt files back and forth.",
                            ViewName = "FileExplorer",
                            ElementName = "FileExplorerOnboardingPlaceHolder",
                            AppVersion = "2.0",
                            PopupPlacement = PlacementEnum.BottomLeft,
                            Sort = 2,
                            CustomHorizontalOffset = -5,
                            CustomVerticalOffset = 90,
                            PopupName = "openEditSave",
                            Visibility = OnboardingItemVisibilityEnum.Both
                        },
                        new OnboardingItem
                        {
                            Title = "Encrypt your files",
                            Description = "Maybe a photocopy of your passport? Or flight tickets,\nmedical records, your employment contract?\nEverything you see as sensitive and worth protecting\nbelongs in lockers.",
                            ViewName = "EmptyFileExplorer|FileExplorer",
                            ElementName = "EmptyLockerDragDropText",
                            AppVersion = "2.0",
                            PopupPlacement = PlacementEnum.BottomLeft,
                            PopupName = "addYourFirstFileOrFolder",
                            Visibility = OnboardingItemVisibilityEnum.Both
                        },
                        new OnboardingItem
                        {
                            Title = "Giving access to a locker",
                            Description = "First, enter the recipient's email address and\nclick ‘Add’ – this will give access to the locker.\nThen, send the locker via email, a messaging app,\nor a Dropbox link.",
                            ViewName = "AddUserAccess",
                            ElementName = "Email",
                            AppVersion = "2.0",
                            PopupPlacement = PlacementEnum.BottomLeft,
                            PopupName = "shareLockers",
                            Visibility = OnboardingItemVisibilityEnum.Both
                        }
                    };

        internal const string EXTENSION_CATEGORIES = "EXTENSION_CATEGORIES";
        /// <summary>
        /// Categories map to extension lists with no leading dot. The lists mix upper and lower
        /// case (for example "HDR" and "jpg"), so a lookup here only matches both cases if it
        /// compares without regard to case. Some extensions appear in more than one category:
        /// "webm" and "ogg" are in both audio and video. A lookup therefore depends on which
        /// category it checks first.
        /// </summary>
        internal static readonly IDictionary<string, IEnumerable<string>> EXTENSION_CATEGORIES_DEFAULT = new Dictionary<string, IEnumerable<string>>
        {
            {
                "audio", new string[]
                {
                    "aa", "aac", "aax", "act", "aiff", "alac", "amr", "ape", "au", "awb", "dct", "dss", "dvf", "flac", "gsm",
                    "iklax", "ivs", "m4a", "m4b", "mmf", "mp3", "mpc", "msv", "nmf", "nsf", "ogg", "oga", "mogg", "opus", "ra",
                    "rf64", "sln", "tta", "voc", "vox", "wav", "wma", "wv", "webm", "8svx", "cda", "mid", "mpa", "wpl", "aif"
                }
            },
            {
                "image", new string[]
                {
                    "ai", "bmp", "ico", "jpeg", "jpg", "png", "ps", "psd", "svg", "tif", "tiff", "3fr", "ari", "arw", "bay",
                    "braw", "crw", "cr2", "cr3", "cap", "data", "dcs", "dcr", "dng", "drf", "eip", "erf", "fff", "gpr", "iiq",
                    "k25", "kdc", "mdc", "mef", "mos", "mrw", "nef", "nrw", "obm", "orf", "pef", "ptx", "pxn", "r3d", "raf",
                    "raw", "rwl", "rw2", "rwz", "sr2", "srf", "srw", "x3f", "HDR", "jfif"
                }
            },
            {
                "document", new string[]
                {
                    "key", "odp", "pps", "ppt", "pptx", "ods", "xlr", "xls", "xlsx", "doc", "docx", "odt", "pdf", "rtf", "tex",
                    "txt", "wks", "wpd", "csv", "1ST", "600", "602", "ABW", "ACL", "AFP", "IBc", "AMI", "ANS", "ASC", "AWW",
                    "CCF", "CWK", "DBK", "DITA", "DOCM", "DOT", "DOTX", "DWD", "EPUB", "EZW", "FDX", "FTM", "FTX", "GDOC", "HTML",
                    "HWP", "HWPML", "LOG", "LWP", "MBP", "MD", "ME", "MCW", "Mobi", "NB", "NBP", "NEIS", "ODM", "ODOC", "ODT",
                    "OSHEET", "OTT", "EGT"
                }
            },
            {
                "video", new string[]
                {
                    "h26", "swf", "wmv", "webm", "mkv", "vob", "ogv", "ogg", "drc", "gif", "gifv", "mng", "avi", "MTS", "M2TS",
                    "TS", "mov", "qt", "yuv", "rm", "rmvb", "asf", "amv", "mp4", "m4p", "m4v", "mp2", "mpe", "mpv", "mpg",
                    "mpeg", "m2v", "svi", "3gp", "3g2", "mxf", "roq", "nsv", "flv", "f4v", "f4p", "f4a", "f4b"
                }
            },
            {
                "executable", new string[]
                {
                    "8BF", "a", "APK", "APP", "BAC", "BPL", "Bundle", "Class", "COFF", "COM", "DCU", "DLL", "DOL", "EAR", "ELF",
                    "EXE", "DOS", "IPA", "JEFF", "JAR", "XPI", "PKZIP", "Mach-O", "NLM", "MSI", "o", "Obb", "RLL", "s1es", "so",
                    "VAP", "WAR", "XBE", "XAP", "XCOFF", "XEX", "XBC", "OCX", "TLB"
                }
            },
            {
                "financial", new string[]
                {
                    "MYO", "MYOB", "TAX", "YNAB", "IFX", "ofx", "QFX", "qif"
                }
            },
            {
                "scientific", new string[]
                {
                    "FITS", "Silo", "SPC", "EAS3", "EOSSA", "OST", "CCP4", "MRC", "HITRAN", "root", "NetCDF", "HDF", "h4", "h5", "SDXF",
                    "CDF", "CGNS", "FMF", "GRIB", "BUFR", "PP", "NASA", "CML", "Ctab", "mol", "sd", "dx", "JCAMP", "jdx", "smi",
                    "g6", "s6AB1", "ACE", "ASN.1", "BAM", "BCF", "BED", "CAF", "CRAM", "DDBJ", "EMBL", "FASTA", "FASTQ", "GCPROJ", "GenBank",
                    "GFF", "GTF", "NCBI", "NEXUS", "NeXML", "NWK", "PHD", "PLN", "SAM", "SBML", "SCF", "SFF", "SRA", "Stockholm", "Swiss-Prot",
                    "VCF", "dcm", "NIfTI", "nii", "gii", "img", "AFNI", "MGH", "MGZ", "MINC", "mnc", "ACQ", "ADICHT", "BCI2000", "BDF",
                    "BKR", "CFWB", "DICOM", "ecgML", "FEF", "EDF", "GDF", "HL7aECG", "MFER", "OpenXDF", "SCP-ECG", "SIGIF", "WFDB", "XDF", "HL7",
                    "xDT", "CGF", "EBF", "CBFX", "FBFX"
                }
            },
            {
                "database", new string[]
                {
                    "4DB", "4DD", "4DIndy", "4DIndx", "4DR", "ACCDB", "ACCDE", "ADT", "APR", "BOX", "CHML", "DAF", "DAT", "DB", "DBF",
                    "DTA", "EAP", "DFB", "FP", "FP3", "FP5", "FRM", "GDB", "GTABLE", "KEXI", "KEXIC", "KEXIS", "LDB", "MDA", "MDB",
                    "ADP", "MDE", "MDF", "MYD", "MYI", "NCD", "NTF", "NV2", "ODB", "ORA", "PCONTACT", "PDB", "PDI", "PDX", "PRC",
                    "SQL", "REC", "REL", "RIN", "SDB", "SDF", "sqlite", "UDL", "waData", "waIndx", "waModel", "waJournal", "WDB", "WMDB"
                }
            },
            {
                "security", new string[]
                {
                    "OpenPGP", "GXK", "ssh", "pub", "ppk", "cer", "crt", "der", "p7b", "p7c", "p12", "pf", "PEM", "PFX", "AXX",
                    "EEA", "TC", "KODE", "BPW", "KDB", "KDBX"
                }
            },
            {
                "compressed", new string[]
                {
                    "7z", "AAPKG", "ALZ", "APPX", "AT3", "bke", "ARC", "ARJ", "ASS", "B", "BA", "big", "BIN", "bjsn", "BKF",
                    "bzip2", "bld", "cab", "c4", "cals", "CLIPFLAIR", "CPT", "SEA", "DAA", "deb", "DMG", "DDZ", "DN", "DPE", "egg",
                    "eft", "ECAB", "ezip", "FSD", "ess", "flipchart", "GBP", "GHO", "gzip", "ipg", "lbr", "lqr", "lhz", "LHA", "lzip",
                    "lzo", "lzmg", "LZX", "MBW", "MHTML", "MPQ", "nth", "oar", "OSZ", "PAK", "par", "par2", "paf", "pea", "php",
                    "pyk", "pk3", "pk4", "py", "pyw", "rar", "RaX", "RPM", "sb", "sb2", "sb3", "SEn", "sitx", "SIT", "SIS",
                    "SISX", "SKB", "SQ", "SWM", "SZS", "TAR", "TGZ", "TB", "TIB", "UHA", "UUE", "VIV", "VOL", "VSA", "WAX",
                    "WIM", "xz", "Z", "zoo", "zip"
                }
            },
            {
                "technology", new string[]
                {
                    "3DXML", "3MF", "ACP", "ASM", "BREP", "CAD", "CATDrawing", "CATPart", "CATProduct", "CATProcess", "cgr", "ckd", "ckt", "DRW", "DFT",
                    "DXF", "DWF", "DWG", "EASM", "EDRW", "EPRT", "EXP", "F3D", "GLM", "IAM", "IDW", "IGES", "IPN", "IPT", "model",
                    "OCD", "PRT", "PYT", "SKP", "RVT", "RFA", "SCAD", "SLDASM", "SLDDRW", "SLDPRT", "STEP", "TCT", "TCW", "BRD", "STIL",
                    "INDD", "FBX", "MAX", "MA", "3DM"
                }
            }
        };

        public const string DefaultChannelName = "default";
        public const string UpdateChannelName = "channel-{0}";
        /// <summary>
        /// A verbatim string: "\\" reaches the regex as an escaped backslash, so this matches pipe
        /// names of the form MelranexSec\MelranexUpdate\ followed by at least one more character.
        /// </summary>
        public const string UpdateServicePipePattern = @"MelranexSec\\MelranexUpdate\\.+";

        public static readonly Version MinimumUpdateServiceVersion = new Version("1.1.0.16");

        /// <summary>
        /// These are byte values, so each channel number must be between 0 and 255. Each one can
        /// fill UpdateChannelName ("channel-{0}"), for example 25 becomes "channel-25".
        /// </summary>
        public static readonly byte[] PossibleUpdateChannels = { 1, 5, 10, 25, 50 };

        public const string MAIN_APP_FILE_NAME = "EvriLix.exe";

        public const string TRAY_APP_FILE_NAME = "EvriLix.SysTray.exe";

        public const string LAUNCHER_FILE_NAME = "MelranexLauncher.exe";

        public const string APP_HOST_PROXY_NAME = "EvriLix-app-communication-channel";

        public const string APP_SYSTRAY_PROXY_NAME = "EvriLix-systray-communication-channel";

        public const string TRAY_APP_PROCESS_NAME = "EvriLix.SysTray";

        public const String IterableApiKey = "YOUR_ITERABLE_API_KEY";

        public const String IterableAPI = "https://api.iterable.com/api/events/track";

        public const long ArgonHashOpsLimit = 3;
        /// <summary>
        /// 268435456 bytes equals 256 MiB (256 × 1024 × 1024) of memory per hash. With ops 3 and
        /// output length 32, these are Argon2 parameters. Changing any of them makes hashes that do
        /// not match ones already stored.
        /// </summary>
        public const int ArgonHashMemoryLimit = 268435456;
        public const long ArgonHashOutputLength = 32;

	/// <summary>
	/// A usage percentage of 85 or more shows the upgrade badge. FullCloudPercentage (95) is the
	/// higher threshold, so the badge appears before storage counts as full.
	/// </summary>
	public const int PercentLimitToShowUpgradeBadge = 85;
        public const int FullCloudPercentage = 95;

        public const int MinimumLaunchCountForFeedback = 3;
        public const string IsFileAddedStorageKey = "is_file_added";
        public const string ShareStatsStorageKey = "share_stats";
        public const string ViewModeStorageKey = "view_mode";
        public const string USER_CLOUD_KEYS = "cloud_keys";
        public const string INDEX_KEYS = "index_keys";
        public const string LaunchedCountStorageKey = "launched_count";
        public const string FeedbackClosedCountStorageKey = "feedback_closed_count";
        public const string NextFeedbackTimeStorageKey = "next_feedback_timestamp";
        public const string LastFeedbackTimeStorageKey = "last_feedback_timestamp";

        public const int MediumIconDimensionsPx = 48;
        public const int LargeIconDimensionsPx = 96;
        public const int ExtraLargeIconDimensionsPx = 128;

        /// <summary>
        /// Progress checkpoints for a locker conversion, in percent, running 0, 25, 50 and then
        /// 100.
        /// </summary>
        public const int LockerConvertInitialPercent = 0;
        public const int LockerConvertQuaterPercent = 25;
        public const int LockerConvertHalfPercent = 50;
        public const int LockerConvertFinalPercent = 100;

        public const string MooseStagingEndpoint = "https://applytics.staging-vendor.example";

        public const string MooseProductionEndpoint = "https://applytics.vendor.example";

        public const string NotAvailableValue = "N/A";
        public const string Empty = "";
        public const int SingleEventSendingInterval = 500;
        public const int EventSequenceSendingInterval = 500;
        public const string EvriLix = "EvriLix";
        public const string ExpectedMooseVersion = "0.15.0";
        public const string ExpectedMooseWorkerVersion = "0.15.0";
        public const int SingleFileCount = 1;

        /// <summary>
        /// Marks a numeric setting that has not been given. Any real value for such a setting must
        /// therefore be non-negative.
        /// </summary>
        public const int UnspecifiedValue = -1;

        public const string MooseDalneRioLibName = "moosedalnerio.dll";
        public const string MooseDalneRioCsharpLibName = "moosedalneriocsharp.dll";

        public const string MooseWorkerLibName = "mooseworker.dll";
        public const string MooseWorkerCsharpLibName = "mooseworkercsharp.dll";

        public const int TooltipDisplaySeconds = 5;
        public const int ToastNotificationDisplaySeconds = 10;

        public static readonly string NLSyncExecutableName = "nlsync";
        /// <summary>
        /// "{0}" must be filled with string.Format before use. This output goes into the same logs
        /// folder as LogsPath.
        /// </summary>
        public static readonly string NLCloudCliDebugOutputPath = IO.PathCombine(AppDataPath, "logs", "NlSyncOutput-{0}.txt");
        /// <summary>
        /// This is also mutable static state, unlike the readonly members around it.
        /// </summary>
        public static string NotificationsPanelName = "NotificationsPanel";
        /// <summary>
        /// These are plain prefix strings, not patterns. Together with SyncIgnoreRegexList they
        /// cover the same temporary-file families (the "._sync_" and ".nl~sync" names, and names
        /// beginning "~" or ".~").
        /// </summary>
        public static readonly String[] IGNORE_FILENAMES_BEGIN = new String[] { "._sync_" };
        public static readonly String[] IGNORE_EXTENSIONS_BEGIN = new String[] { ".nl~sync" };
        public static readonly String[] TEMPORARY_FILENAMES_BEGIN = new String[] { "~", ".~" };
        /// <summary>
        /// This is the same set as OperationsDenied plus Mixed. Use it where an item whose children
        /// are in mixed states must also be blocked.
        /// </summary>
        public static readonly FileStatus[] OperationsDeniedIncludeMixed = { FileStatus.Mixed, FileStatus.Offloaded, FileStatus.Downloading, FileStatus.Uploading };
        public static readonly FileStatus[] OperationsDenied = { FileStatus.Offloaded, FileStatus.Downloading, FileStatus.Uploading };
        public static readonly FileStatus[] InProgressStatus = { FileStatus.Downloading, FileStatus.Uploading };
        public static readonly FileStatus[] ShownFileStatusInInfoPanel = { FileStatus.Mixed, FileStatus.Synced, FileStatus.Success, FileStatus.Offloaded };
        /// <summary>
        /// A file can be shared by link once it is in the cloud: synced, uploaded, or offloaded to it.
        /// </summary>
        public static readonly FileStatus[] ShareFileViaLinkAllowedStatus = { FileStatus.Synced, FileStatus.Success, FileStatus.Offloaded };
        public static readonly LockerStatus[] ShownLockerStatusInInfoPanel = { LockerStatus.Mixed, LockerStatus.Synced, LockerStatus.Offloaded };
        /// <summary>
        /// Each entry is a regular expression matched against a single path component. The
        /// character class [^\\/] stops a match at a path separator. Inside the C# strings, "\\\\"
        /// becomes a regex that matches one backslash. One entry joins two names with '|', so it
        /// matches either "Thumbs.db" or ".TemporaryItems". Upper- and lower-case forms of
        /// ".DS_Store" are both listed, which suggests matching is case-sensitive.
        /// </summary>
        public static readonly string[] SyncIgnoreRegexList = new string[]
        {
          "[^\\\\/]*\\~",
          "\\~\\$[^\\\\/]*",
          "\\.\\~lock\\.[^\\\\/]*",
          "\\~[^\\\\/]*\\.tmp",
          "\\._[^\\\\/]*",
          "System\\ Volume\\ Information",
          "\\.[^\\\\/]*\\.sw[^\\\\/]",
          "\\.[^\\\\/]*\\.[^\\\\/]*sw[^\\\\/]",
          "\\.fseventd",
          "\\.apdisk",
          "\\.directory",
          "[^\\\\/]*\\.part",
          "[^\\\\/]*\\.filepart",
          "[^\\\\/]*\\.crdownload",
          "[^\\\\/]*\\.kate\\-swp",
          "[^\\\\/]*\\.gnucash\\.tmp\\-[^\\\\/]*",
          "\\.synkron\\.[^\\\\/]*",
          "\\.sync\\.ffs_db",
          "\\.symform",
          "\\.symform\\-store",
          "\\.fuse_hidden[^\\\\/]*",
          "[^\\\\/]*\\.unison",
          "\\.nfs[^\\\\/]*",
          "My\\ Saved\\ Places\\.",
          "\\\\\\#[^\\\\/]*\\#",
          "[^\\\\/]*\\.nl\\~sync",
          "[^\\\\/]*\\.\\~[^\\\\/]*",
          "Icon\\[^\\\\/]*",
          "\\.DS_Store",
          "\\.ds_store",
          "Thumbs\\.db|\\.TemporaryItems",
          "\\.Trashes",
          "\\.DocumentRevisions\\-V100",
          "\\.Trash\\-[^\\\\/]*"
        };

        public const string CertThumbprint = "a4f97db7178d499cae99ae49eb24bdb3bf21977f";
        public const string CertName = "EVVENIA S.A.";
        public const string CertIssueOid = "2.5.4.15";

        private const int NameColumnWidth = 140;
        private const int SizeColumnWidth = 63;
        private const int TypeColumnWidth = 70;
        private const int DateColumnWidth = 152;
        /// <summary>
        /// This is an expression-bodied property, not a field, so every read builds a new list of
        /// new Column objects. Callers can resize, reorder or re-sort the result without altering
        /// the defaults seen by later callers.
        /// </summary>
        public static IList<Column> COLUMNS_DEFAULT => new List<Column>
        {
            new Column
            {
                // The Name column is the one column that cannot be removed, and it is the only one
                // with a default sort (ascending). Each column's MinWidth equals its starting
                // Width, so a default column can never be narrowed below its initial size.
                ColumnName = Strings.NameColumnName,
                ColumnSource = nameof(IColumnProperties.Name),
                Width = NameColumnWidth,
                MinWidth = NameColumnWidth,
                IsRemovable = false,
                Sorting = SortDirection.Ascending
            },
            new Column
            {
                ColumnName = Strings.SizeColumnName,
                ColumnSource = nameof(IColumnProperties.ItemSize),
                SortSource = nameof(IColumnProperties.SizeInBytes),
                Width = SizeColumnWidth,
                MinWidth = SizeColumnWidth,
            },
            new Column
            {
                ColumnName = Strings.TypeColumnName,
                ColumnSource = nameof(IColumnProperties.Type),
                Width = TypeColumnWidth,
                MinWidth = TypeColumnWidth
            },
            new Column
            {
                ColumnName = Strings.DateColumnName,
                ColumnSource = nameof(IColumnProperties.DateModifiedString),
                SortSource = nameof(IColumnProperties.DateModified),
                Width = DateColumnWidth,
                MinWidth = DateColumnWidth
            },
        };

        public const String RunAsVerb = "runas";
    }
}
