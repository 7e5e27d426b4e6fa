/*
 * Guesses a file's real type from its content and renames the file to "Restored" plus the matching
 * extension in the same folder. FindAllExtensions walks a list of paths and calls FindExtension on
 * each one, reporting progress after every file. TryGettingFileExtension reads up to 4096 header
 * bytes and first tries the Myrmec signature sniffer. A "doc" match is then refined with a second,
 * Office-only sniffer, and a "zip" match by opening the file as a System.IO.Packaging package.
 * When no signature matches, the header goes to urlmon's FindMimeFromData, and the MIME type is
 * mapped to an extension through the registry or the built-in table. RenameFolders separately
 * renames every nested folder, deepest ones first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Win32;
using Myrmec;
using EvriLix.Core.Extensions;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.SystemBase;
using ZetaLongPaths;

namespace EvriLix.FileSystem.Shared
{
    public static class FileExtensionRestorer
    {
        #region Variables

        /// <summary>
        /// Upper bound on header bytes read per file, and the buffer size handed to
        /// FindMimeFromData, which reads no more than 4096 bytes anyway. The Office signatures sit
        /// at offset 512, so they can only match files of at least 512 bytes plus the signature
        /// length.
        /// </summary>
        private const int MaxContentLength = 1024 * 4;

        #endregion

        #region DLLImport

        /// <summary>
        /// GetMimeFromFile treats any nonzero return value as a failing HRESULT. On success it
        /// copies the string behind ppwzMimeOut and then releases that buffer with
        /// Marshal.FreeCoTaskMem.
        /// </summary>
        [DllImport(@"urlmon.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int FindMimeFromData(
            IntPtr pBC,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzUrl,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 3)] byte[] pBuffer,
            // The maximum size, in bytes, of the buffer to analyze; 
            // however, FindMimeFromData will not read more than 4096 bytes of the buffer.
            int cbSize,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzMimeProposed,
            int dwMimeFlags, // 0 (reserved)
            out IntPtr ppwzMimeOut, // The suggested MIME type.
            int dwReserved); // Reserved; must be zero.

        #endregion

        #region Sniffers

        /// <summary>
        /// Shared for the life of the process and stays null until MainSniffer is first read;
        /// _officeSniffer follows the same pattern through OfficeSniffer.
        /// </summary>
        private static Sniffer? _mainSniffer;
        private static Sniffer? _officeSniffer;
        /// <summary>
        /// Builds the sniffer on first access. The null-forgiving return relies on
        /// InitializeMainSniffer assigning _mainSniffer before it can throw.
        /// </summary>
        private static Sniffer MainSniffer
        {
            get
            {
            if (_mainSniffer == null)
                {
                    InitializeMainSniffer();
                }

                return _mainSniffer!;
            }
        }

        /// <summary>
        /// Same lazy pattern as MainSniffer, but for the sniffer that only knows the Office
        /// signatures.
        /// </summary>
        private static Sniffer OfficeSniffer
        {
            get
            {
            if (_officeSniffer == null)
                {
                    InitializeOfficeSniffer();
            }

                return _officeSniffer!;
            }
        }

        /// <summary>
        /// Puts Myrmec's built-in unfrequent and common tables and CustomSignatures into one
        /// sniffer. Match can report several extensions, and TryGettingFileExtension keeps only the
        /// first one.
        /// </summary>
        private static void InitializeMainSniffer()
        {
            _mainSniffer = new Sniffer();
            _mainSniffer.Populate(FileTypes.Unfrequent);
            _mainSniffer.Populate(FileTypes.Common);
            _mainSniffer.Populate(CustomSignatures);
        }

        /// <summary>
        /// Holds only CustomOfficeSignatures. It is consulted solely after the main sniffer reports
        /// "doc", to tell xls, doc and ppt apart.
        /// </summary>
        private static void InitializeOfficeSniffer()
        {
            _officeSniffer = new Sniffer();
            _officeSniffer.Populate(CustomOfficeSignatures);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Renames every folder below path, at any depth, to the path returned for "RestoredFolder"
        /// in its parent; the folder at path itself keeps its name. The recursive call runs before
        /// the move, so a folder's children are handled while its own path is still the one just
        /// listed.
        /// </summary>
        public static async Task RenameFolders(string path)
        {
            await Task.Run(async () =>
            {
                var folder = new ZlpDirectoryInfo(path);
                foreach (var subFolder in folder.GetDirectories())
                {
                    // Builds the child's full path from the parent's full name and a backslash,
                    // then recurses into it before moving it.
                    await RenameFolders(subFolder.Parent.FullName + "\\" + subFolder.Name);
                    // Every subfolder is given the base name RestoredFolder. The actual
                    // destination is whatever ResolveFolderUniquePath returns for that base inside
                    // the same parent.
                    var newFolderPath = FileSystemManagerHelper.ResolveFolderUniquePath(subFolder.Parent.FullName + "\\RestoredFolder");
                    subFolder.MoveTo(newFolderPath);
                }
            });
        }

        /// <summary>
        /// Collects the original path of each file in path and all of its subdirectories into one
        /// array; directories themselves are not listed.
        /// </summary>
        public static async Task<string[]> GetAllLockerFiles(string path)
        {
            var folder = new ZlpDirectoryInfo(path);
            return await Task.Run(
                () => folder.GetFiles(SearchOption.AllDirectories).SelectToArray(f => f.OriginalPath)
            );
        }

        /// <summary>
        /// Processes files one at a time, in array order, on a background thread. A failure on one
        /// file is logged inside FindExtension and the loop moves on. For three files the callback
        /// receives indices (0,2), (1,2) and (2,2).
        /// </summary>
        public static async Task FindAllExtensions(string[] files, Func<string, int, int, Task<ProgressUpdateResult>> callback)
        {
            await Task.Run(() =>
            {
                var index = 0;
                foreach (var file in files)
                {
                    index++;
                    FindExtension(file);
                    // The status text uses the 1-based count and the total, for example 2 and 3.
                    // The two numeric arguments are zero-based: the current position and the last
                    // index.
                    callback(string.Format(Strings.ExtensionRestoreProgressStatus, index, files.Length), index - 1, files.Length - 1);
                }
            });
        }

        /// <summary>
        /// Replaces the whole file name with "Restored" plus the detected extension, in the same
        /// folder, at the path returned by ResolveUniquePath. For example, ".pdf" becomes
        /// "Restored.pdf" or whatever variant that helper returns. Any exception, including a
        /// missing file, a MIME lookup error or a failed move, is logged and swallowed so batch
        /// runs continue.
        /// </summary>
        public static void FindExtension(string path)
        {
            try
            {
                var extension = TryGettingFileExtension(path);

                // Directories and content that no source recognises come back empty or null, and
                // the file is left untouched.
                if (string.IsNullOrWhiteSpace(extension))
                {
                    return;
                }

                var modifiedFileName = $"Restored{extension}";

                var newFilePath = FileSystemManagerHelper.ResolveUniquePath(IO.PathCombine(IO.GetParent(path), modifiedFileName));

                IO.MoveFile(path, newFilePath);
            }
            catch (Exception e)
            {
                MelranexLoggerInitializer.GetInstance().Error("Unable to restore file extension.", e);
            }
        }

        #endregion

        #region Private
        /// <summary>
        /// Returns an extension with a leading dot, or an empty string for a directory. Signature
        /// matching wins whenever the main sniffer finds anything. The MIME route (urlmon, then
        /// registry, then MimeTypes) runs only when there is no signature match.
        /// </summary>
        private static string? TryGettingFileExtension(string file)
        {
            // Both checks must hold for the path to count as a folder; only then is it skipped
            // without opening it.
            if (IO.DirectoryExists(file) && IO.IsFolder(file))
            {
                return string.Empty;
            }

            // maxContent is the number of bytes requested, min(file length, 4096), and is reused
            // as the buffer size for FindMimeFromData.
            var header = GetFileHeader(file, out int maxContent);
            var extension = MainSniffer.Match(header)
            .FirstOrDefault();

            if (extension != null)
            {
                // A "doc" hit is narrowed with the Office signatures at offset 512. If none of
                // them match, it stays "doc".
                if (extension == "doc")
                {
                    extension = CheckForOffice(header);
                }

                // A "zip" hit may be a package whose top-level part folder identifies a more
                // specific container type. An xls or ppt result from the previous step skips this
                // check.
                if (extension == "zip")
                {
                    extension = CheckForContainer(file);
                }

                // Sniffer results carry no dot. Checking the first character stops a value that
                // already starts with '.' from getting a second one.
                if (extension[0] != '.')
                {
                    extension = $".{extension}";
                }

                return extension;
            }

            // Fallback path. A failing FindMimeFromData throws here, and FindExtension catches and
            // logs the exception.
            var mime = GetMimeFromFile(file, header, maxContent);
            var defaultExtension = GetDefaultExtension(mime);

            // GetDefaultExtension already falls back to MimeTypes when the registry has no
            // Extension value. This second lookup therefore only changes the result when the
            // registry value exists but is blank.
            if (string.IsNullOrWhiteSpace(defaultExtension))
            {
                defaultExtension = GetExtensionFromList(mime);
            }

            // Entries in MimeTypes have no dot, while a registry value may already have one; only
            // undotted values get the dot prepended.
            if (defaultExtension != null && defaultExtension[0] != '.')
            {
                defaultExtension = $".{defaultExtension}";
            }

            return defaultExtension ?? string.Empty;
        }

        /// <summary>
        /// Fills a buffer sized min(file length, 4096) from the start of the file with one Read
        /// call and closes the stream. A missing file throws FileNotFoundException before anything
        /// is opened.
        /// </summary>
        private static byte[] GetFileHeader(string file, out int maxContent)
        {
            if (!IO.FileExists(file))
            {
                throw new FileNotFoundException(file + " not found");
            }

            // Example: a 1000-byte file gives 1000, a 10 MB file gives 4096 and an empty file
            // gives 0.
            maxContent = (int)Math.Min(IO.FileInfo(file).Length, MaxContentLength);

            var fs = IO.Open(file, FileMode.Open, FileAccess.Read);

            var buf = new byte[maxContent];
            fs.Read(buf, 0, maxContent);
            fs.Close();

            return buf;
        }

        /// <summary>
        /// Returns the Office sniffer's first match, so xls, doc or ppt, and otherwise the "doc"
        /// that the main sniffer already reported.
        /// </summary>
        private static string CheckForOffice(byte[] header)
        {
            return OfficeSniffer.Match(header).FirstOrDefault() ?? "doc";
        }

        /// <summary>
        /// Opens the file read-only as a package and scans its parts. The first part whose
        /// top-level folder equals a ContainerFileTypes display name sets the extension to that
        /// type's description. A FileFormatException keeps "zip"; any other exception reaches
        /// FindExtension's handler.
        /// </summary>
        private static string CheckForContainer(string path)
        {
            var extension = "zip";
            try
            {
                using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
                {
                    foreach (var part in package.GetParts())
                    {
                        // Part URIs start with '/'. Splitting "/word/document.xml" into at most
                        // three pieces gives "", "word" and "document.xml", so index 1 is the
                        // top-level folder. A part at the root yields its own file name instead.
                        var folder = part.Uri.ToString().Split(new[] { '/' }, 3)[1];
                        // CheckWithFileTypes resets extension to "zip" on every miss, so the loop
                        // ends with "zip" unless some part matches.
                        if (CheckWithFileTypes(folder, out extension))
                        {
                            break;
                        }
                    }
                }
            }
            catch (FileFormatException)
            {
                // A plain zip that is not a package keeps the "zip" extension.
                extension = "zip";
            }

            return extension;
        }

        /// <summary>
        /// Passes the file path as the URL hint and the header bytes as the data, with no proposed
        /// MIME type. A nonzero HRESULT is turned into an exception and thrown.
        /// </summary>
        private static string GetMimeFromFile(string file, byte[] header, int maxContent)
        {
            var mimeProposed = FindMimeFromData(IntPtr.Zero, file, header, maxContent, null, 0, out var mimeOut, 0);

            if (mimeProposed != 0)
            {
                throw Marshal.GetExceptionForHR(mimeProposed);
            }

            // Copies the native string into a managed one before freeing it; after FreeCoTaskMem
            // the pointer must not be read again.
            string mimeType = Marshal.PtrToStringUni(mimeOut);
            Marshal.FreeCoTaskMem(mimeOut);

            return mimeType;
        }

        /// <summary>
        /// Reads the Extension value under HKEY_CLASSES_ROOT\MIME\Database\Content
        /// Type\&lt;mimeType&gt;. When the key or the value is missing, MimeTypes is used instead.
        /// </summary>
        private static string GetDefaultExtension(string mimeType)
        {
            var key = @"MIME\Database\Content Type\" + mimeType;

            var regKey = Registry.ClassesRoot.OpenSubKey(key, false);

            // MIME types present in Windows Registry
            var result = regKey?.GetValue("Extension", null);

            return result == null ? GetExtensionFromList(mimeType) : result.ToString();
        }

        /// <summary>
        /// Exact, case-sensitive dictionary lookup. An unknown MIME type gives an empty string
        /// rather than null.
        /// </summary>
        private static string GetExtensionFromList(string mimeType)
        {
            MimeTypes.TryGetValue(mimeType, out var value);
            return value ?? string.Empty;
        }

        /// <summary>
        /// Compares the folder name with every ContainerFileTypes value's display name using
        /// ordinal, case-sensitive string equality. On the first hit it returns true, with that
        /// value's description as the extension; otherwise it returns false with "zip".
        /// </summary>
        private static bool CheckWithFileTypes(string folder, out string extension)
        {
            extension = "zip";
            foreach (ContainerFileTypes type in EnumExtensions.GetValues<ContainerFileTypes>())
            {
                if (folder == type.ToDisplayName())
                {
                    extension = type.ToDescription();
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Collections

        /// <summary>
        /// Maps MIME types to extensions without a dot, used when the registry has no entry. Keys
        /// are case-sensitive. Adding a key that is already present makes the initializer throw the
        /// first time the class is used.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>
        {
            // MIME types absent in Windows Registry
            {"application/x-bytecode.python", "pyc"},
            {"application/acad", "dwg"},
            {"application/arj", "arj"},
            {"application/base64", "mm"},
            {"application/book", "book"},
            {"application/cdf", "cdf"},
            {"application/clariscad", "ccad"},
            {"application/commonground", "dp"},
            {"application/drafting", "drw"},
            {"application/dxf", "dxf"},
            {"application/envoy", "evy"},
            {"application/excel", "xls"},
            {"application/futuresplash", "spl"},
            {"application/groupwise", "vew"},
            {"application/i-deas", "unv"},
            {"application/iges", "iges"},
            {"application/inf", "inf"},
            {"application/java", "class"},
            {"application/lha", "lha"},
            {"application/lzx", "lzx"},
            {"application/marc", "mrc"},
            {"application/mbedlet", "mbd"},
            {"application/mcad", "mcd"},
            {"application/mime", "aps"},
            {"application/mspowerpoint", "ppt"},
            {"application/msword", "doc"},
            {"application/mswrite", "wri"},
            {"application/netmc", "mcp"},
            {"application/octet-stream", "bin"},
            {"application/oda", "oda"},
            {"application/pdf", "pdf"},
            {"application/pkcs-12", "p12"},
            {"application/pkcs-crl", "crl"},
            {"application/pkcs10", "p10"},
            {"application/pkcs7-mime", "p7c"},
            {"application/pkix-cert", "cer"},
            {"application/postscript", "ps"},
            {"application/pro_eng", "prt"},
            {"application/ringing-tones", "rng"},
            {"application/rtf", "rtx"},
            {"application/sdp", "sdp"},
            {"application/sea", "sea"},
            {"application/set", "set"},
            {"application/sla", "stl"},
            {"application/smil", "smil"},
            {"application/solids", "sol"},
            {"application/sounder", "sdr"},
            {"application/step", "step"},
            {"application/streamingmedia", "ssm"},
            {"application/toolbook", "tbk"},
            {"application/vda", "vda"},
            {"application/vnd.fdf", "fdf"},
            {"application/vnd.hp-hpgl", "hgl"},
            {"application/vnd.hp-pcl", "pcl"},
            {"application/vnd.ms-pki.certstore", "sst"},
            {"application/vnd.ms-pki.pko", "pko"},
            {"application/vnd.ms-pki.seccat", "cat"},
            {"application/vnd.ms-powerpoint", "ppa"},
            {"application/vnd.ms-project", "mpp"},
            {"application/vnd.nokia.configuration-message", "ncm"},
            {"application/vnd.rn-realmedia", "rm"},
            {"application/vnd.rn-realplayer", "rnx"},
            {"application/vnd.wap.wmlc", "wmlc"},
            {"application/vnd.wap.wmlscriptc", "wmlsc"},
            {"application/vnd.xara", "web"},
            {"application/vocaltec-media-desc", "vmd"},
            {"application/vocaltec-media-file", "vmf"},
            {"application/wordperfect", "wp"},
            {"application/wordperfect6.0", "w60"},
            {"application/wordperfect6.1", "w61"},
            {"application/x-123", "wk1"},
            {"application/x-aim", "aim"},
            {"application/x-authorware-bin", "aab"},
            {"application/x-authorware-map", "aam"},
            {"application/x-authorware-seg", "aas"},
            {"application/x-bcpio", "bcpio"},
            {"application/x-bsh", "bsh"},
            {"application/x-bzip", "bz"},
            {"application/x-bzip2", "bz2"},
            {"application/x-cdlink", "vcd"},
            {"application/x-chat", "chat"},
            {"application/x-cmu-raster", "ras"},
            {"application/x-cocoa", "cco"},
            {"application/x-compressed", "gz"},
            {"application/x-conference", "nsc"},
            {"application/x-cpio", "cpio"},
            {"application/x-cpt", "cpt"},
            {"application/x-director", "dir"},
            {"application/x-dvi", "dvi"},
            {"application/x-esrehber", "es"},
            {"application/x-frame", "mif"},
            {"application/x-freelance", "pre"},
            {"application/x-gtar", "gtar"},
            {"application/x-helpfile", "help"},
            {"application/x-httpd-imap", "imap"},
            {"application/x-ima", "ima"},
            {"application/x-internett-signup", "ins"},
            {"application/x-inventor", "iv"},
            {"application/x-ip2", "ip"},
            {"application/x-java-commerce", "jcm"},
            {"application/x-javascript", "js"},
            {"application/x-koan", "skd"},
            {"application/x-ksh", "ksh"},
            {"application/x-latex", "latex"},
            {"application/x-lisp", "lsp"},
            {"application/x-livescreen", "ivy"},
            {"application/x-lotus", "wq1"},
            {"application/x-lotusscreencam", "scm"},
            {"application/x-magic-cap-package-1.0", "mc$"},
            {"application/x-mix-transfer", "nix"},
            {"application/x-mplayer2", "asx"},
            {"application/x-msdownload", "exe"},
            {"application/x-navi-animation", "ani"},
            {"application/x-navidoc", "nvd"},
            {"application/x-navimap", "map"},
            {"application/x-netcdf", "nc"},
            {"application/x-newton-compatible-pkg", "pkg"},
            {"application/x-nokia-9000-communicator-add-on-software", "aos"},
            {"application/x-omc", "omc"},
            {"application/x-omcdatamaker", "omcd"},
            {"application/x-omcregerator", "omcr"},
            {"application/x-pixclscript", "plx"},
            {"application/x-pkcs7-certificates", "spc"},
            {"application/x-pkcs7-signature", "p7a"},
            {"application/x-portable-anymap", "pnm"},
            {"application/x-project", "mpv"},
            {"application/x-qpro", "wb1"},
            {"application/x-seelogo", "sl"},
            {"application/x-shockwave-flash", "swf"},
            {"application/x-sit", "sit"},
            {"application/x-sprite", "sprite"},
            {"application/x-sv4cpio", "sv4cpio"},
            {"application/x-sv4crc", "sv4crc"},
            {"application/x-tar", "tar"},
            {"application/x-tbook", "sbk"},
            {"application/x-tcl", "tcl"},
            {"application/x-tex", "tex"},
            {"application/x-texinfo", "texinfo"},
            {"application/x-troff-man", "man"},
            {"application/x-troff-me", "me"},
            {"application/x-troff-ms", "ms"},
            {"application/x-troff", "tr"},
            {"application/x-ustar", "ustar"},
            {"application/x-visio", "vsd"},
            {"application/x-vnd.audioexplosion.mzz", "mzz"},
            {"application/x-vnd.ls-xpix", "xpix"},
            {"application/x-vrml", "vrml"},
            {"application/x-wais-source", "src"},
            {"application/x-winhelp", "hlp"},
            {"application/x-wintalk", "wtk"},
            {"application/x-world", "wrl"},
            {"application/x-x509-ca-cert", "der"},
            {"audio/aiff", "aif"},
            {"audio/basic", "au"},
            {"audio/it", "it"},
            {"audio/make", "my"},
            {"audio/mid", "rmi"},
            {"audio/midi", "midi"},
            {"audio/mod", "mod"},
            {"audio/mpeg", "mpa"},
            {"audio/mpeg3", "mp3"},
            {"audio/nspaudio", "lma"},
            {"audio/s3m", "s3m"},
            {"audio/tsp-audio", "tsi"},
            {"audio/tsplayer", "tsp"},
            {"audio/vnd.qcelp", "qcp"},
            {"audio/voc", "voc"},
            {"audio/voxware", "vox"},
            {"audio/wav", "wav"},
            {"audio/x-gsm", "gsd"},
            {"audio/x-jam", "jam"},
            {"audio/x-liveaudio", "lam"},
            {"audio/x-mpequrl", "m3u"},
            {"audio/x-pn-realaudio-plugin", "rpm"},
            {"audio/x-pn-realaudio", "rmp"},
            {"audio/x-psid", "sid"},
            {"audio/x-twinvq-plugin", "vqe"},
            {"audio/x-twinvq", "vqf"},
            {"audio/x-vnd.audioexplosion.mjuicemediafile", "mjf"},
            {"audio/xm", "xm"},
            {"drawing/x-dwf (old)", "dwf"},
            {"i-world/i-vrml", "ivr"},
            {"image/bmp", "bmp"},
            {"image/cmu-raster", "rast"},
            {"image/fif", "fif"},
            {"image/florian", "turbot"},
            {"image/g3fax", "g3"},
            {"image/gif", "gif"},
            {"image/ief", "ief"},
            {"image/jpeg", "jpg"},
            {"image/jutvision", "jut"},
            {"image/naplps", "naplps"},
            {"image/pict", "pict"},
            {"image/png", "png"},
            {"image/tiff", "tif"},
            {"image/vasa", "mcf"},
            {"image/vnd.dwg", "svf"},
            {"image/vnd.fpx", "fpx"},
            {"image/vnd.rn-realflash", "rf"},
            {"image/vnd.rn-realpix", "rp"},
            {"image/vnd.wap.wbmp", "wbmp"},
            {"image/vnd.xiff", "xif"},
            {"image/x-icon", "ico"},
            {"image/x-jg", "art"},
            {"image/x-jps", "jps"},
            {"image/x-niff", "niff"},
            {"image/x-pcx", "pcx"},
            {"image/x-pict", "pct"},
            {"image/x-portable-bitmap", "pbm"},
            {"image/x-portable-graymap", "pgm"},
            {"image/x-portable-pixmap", "ppm"},
            {"image/x-quicktime", "qtif"},
            {"image/x-rgb", "rgb"},
            {"image/x-xpixmap", "xpm"},
            {"message/rfc822", "mhtml"},
            {"model/vrml", "wrz"},
            {"model/x-pov", "pov"},
            {"paleovu/x-pv", "pvu"},
            {"text/asp", "asp"},
            {"text/css", "css"},
            {"text/html", "html"},
            {"text/pascal", "pas"},
            {"text/plain", "txt"},
            {"text/richtext", "rtf"},
            {"text/scriplet", "wsc"},
            {"text/sgml", "sgml"},
            {"text/tab-separated-values", "tsv"},
            {"text/uri-list", "uri"},
            {"text/vnd.abc", "abc"},
            {"text/vnd.wap.wml", "wml"},
            {"text/vnd.wap.wmlscript", "wmls"},
            {"text/webviewhtml", "htt"},
            {"text/x-asm", "asm"},
            {"text/x-audiosoft-intra", "aip"},
            {"text/x-c", "cpp"},
            {"text/x-component", "htc"},
            {"text/x-fortran", "for"},
            {"text/x-la-asf", "lsx"},
            {"text/x-pascal", "p"},
            {"text/x-script.phyton", "py"},
            {"text/x-script.rexx", "rexx"},
            {"text/x-script.tcsh", "tcsh"},
            {"text/x-server-parsed-html", "ssi"},
            {"text/x-setext", "etx"},
            {"text/x-speech", "talk"},
            {"text/x-uil", "uil"},
            {"text/x-vcalendar", "vcs"},
            {"text/xml", "xml"},
            {"video/animaflex", "afl"},
            {"video/avi", "avi"},
            {"video/avs-video", "avs"},
            {"video/dl", "dl"},
            {"video/fli", "fli"},
            {"video/gl", "gl"},
            {"video/mpeg", "mpeg"},
            {"video/quicktime", "mov"},
            {"video/vdo", "vdo"},
            {"video/vivo", "vivo"},
            {"video/vnd.rn-realvideo", "rv"},
            {"video/vosaic", "vos"},
            {"video/x-amt-demorun", "xdr"},
            {"video/x-dv", "dv"},
            {"video/x-flv", "flv"},
            {"video/x-isvideo", "isu"},
            {"video/x-motion-jpeg", "mjpg"},
            {"video/x-ms-asf", "asf"},
            {"video/x-qtc", "qtc"},
            {"video/x-sgi-movie", "movie"},
            {"windows/metafile", "wmf"},
            {"x-conference/x-cooltalk", "ice"},
            {"x-world/x-3dmf", "3dm"},
            {"x-world/x-vrt", "vrt"},
            {"xgl/drawing", "xgz"},
            {"xgl/movie", "xmz"},
        };

        /// <summary>
        /// Here you can add your own signatures. The signature given should be in HEX
        /// </summary>
        private static readonly List<Record> CustomSignatures = new List<Record>
        {
            /* MultiMedia File Types */
            new Record("mp4", "00 00 00 18 66 74 79 70 69 73 6F 6D",4),  // MP4
            new Record("mp4", "00 00 00 18 66 74 79 70"),  // MP4 "....ftyp"
            new Record("mp4", "00 00 00 20 66 74 79 70 69 73 6F 6D"),  // MP4
            new Record("mp4", "00 00 00 20 66 74 79 70 69 73 6F 32"),  // iPhone video
            new Record("mp4", "00 00 00 1C 66 74 79 70 6D 70 34 31"),  // MP4 v2
            new Record("mov", "00 00 00 14 66 74 79 70 71 74"),  // MOV
            new Record("avi", "52 49 46 46 ?? ?? ?? ?? 41 56 49 20"),  // AVI
            new Record("db", "53 51 4C 69 74 65 20 66 6F 72 6D 61 74 20 33 00"),  // sqlite db
            new Record("RAF", "46 55 4a 49 46 49 4c 4d 43 43 44 2d 52 41 57"),
            new Record("mdb", "00 01 00 00 53 74 61 6E 64 61 72 64 20 4A 65 74 20 44 42"), // mdb Microsoft Database
            new Record("X3F", "46 4F 56 62"),  // x3f
            new Record("RAW", "49 49 55 00"),  // ".RAW" or "II...."
            new Record("ORF", "49 49 52 53"),  // ORF raw
            new Record("ORI", "49 49 52 4F"),  // ORI
            new Record("MRW", "00 4D 52 4D"),  // Sony RAW 0x 00 'M' 'R' 'M'
            new Record("MDC", "00 00 FF 1F"),  // Minolta RAW 0x 00 00 FF 1F
            new Record("RAW", "69 69 6B 85"),  // ".RAW"
            new Record("GPR", "49 49 2A 00"),
            new Record("RAW", "D0 09 C0 1A"),  // ".RAW"
            new Record("raw", "10 33 b0 57"),  // ".RAW"
            new Record("CRW", "49 49 1A 00"),  // CRW raw
            new Record("ari", "41 52 52 49")
        };

        /// <summary>
        /// Every record is matched starting at byte offset 512 of the header, and "??" stands for
        /// any byte. The first match is used, so when more than one record matches, the earlier
        /// entries in Myrmec's result decide the type.
        /// </summary>
        private static readonly List<Record> CustomOfficeSignatures = new List<Record>
        {
            // .xls
            new Record("xls", "09 08 10 00 00 06 05 00", 512),
            new Record("xls", "FD FF FF FF 10", 512),
            new Record("xls", "FD FF FF FF 1F", 512),
            new Record("xls", "FD FF FF FF 23", 512),
            new Record("xls", "FD FF FF FF 28", 512),
            new Record("xls", "FD FF FF FF 29", 512),

            // .doc
            new Record("doc", "EC A5 C1 00", 512),

            // .ppt
            new Record("ppt", "00 6E 1E F0", 512),
            new Record("ppt", "0F 00 E8 03", 512),
            new Record("ppt", "A0 46 1D F0", 512),
            new Record("ppt", "FD FF FF FF 0E 00 00 00", 512),
            new Record("ppt", "FD FF FF FF 1C 00 00 00", 512),
            new Record("ppt", "FD FF FF FF 43 00 00 00", 512),
            new Record("ppt", "FD FF FF FF ?? ?? 00 00 FE FF FF FF FD", 512),
        };

        #endregion
    }
}
