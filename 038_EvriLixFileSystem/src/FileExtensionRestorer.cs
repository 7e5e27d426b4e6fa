/*
 * Restores lost file extensions by reading each file's first bytes, guessing its type, and moving
 * the file to a "Restored" name with that extension in the same folder. Detection runs in tiers. A
 * Myrmec Sniffer holding library and custom signatures is tried first, and a second Sniffer
 * refines "doc" hits. An Open Packaging check refines "zip" hits. The last resort is the Windows
 * urlmon MIME sniffer, whose MIME type is mapped to an extension through the registry or a
 * built-in table. Both sniffers are static, built lazily on first use and shared by every call,
 * while GetAllLockerFiles lists files in the form FindAllExtensions consumes and RenameFolders
 * separately renames subfolders.
 */
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32;
using Myrmec;
using EvriLix.Data.Languages;
using EvriLix.Logging.Enums;
using EvriLix.SharedLib;
using EvriLix.SharedLib.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ZetaLongPaths;

namespace EvriLix.FileSystem
{
    public static class FileExtensionRestorer
    {
        /// <summary>
        /// Upper bound, in bytes, on the header read from each file. The same buffer feeds both the
        /// signature sniffers and the urlmon lookup, so a signature that sits beyond this many
        /// bytes can never be seen.
        /// </summary>
        private const int MaxContentLength = 4096;

        /// <summary>
        /// Lazily created by MainSniffer and reused for every later match.
        /// </summary>
        private static Sniffer _mainSniffer;
        /// <summary>
        /// Lazily created by OfficeSniffer and only consulted after the main sniffer reports "doc".
        /// </summary>
        private static Sniffer _officeSniffer;

        /// <summary>
        /// P/Invoke into the Windows URL moniker library, used as the last detection tier when no
        /// byte signature matched. The buffer is marshalled with its length taken from cbSize
        /// (SizeParamIndex = 3), so cbSize must not exceed the array length.
        /// </summary>
        [DllImport("urlmon.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int FindMimeFromData(
            IntPtr pBC,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzUrl,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 3)]
            byte[] pBuffer,
            int cbSize,
            [MarshalAs(UnmanagedType.LPWStr)] string pwzMimeProposed,
            int dwMimeFlags,
            out IntPtr ppwzMimeOut,
            int dwReserved);

        /// <summary>
        /// Fallback from MIME type to extension, used only when the registry has no Extension value
        /// for the type. Values carry no leading dot; the caller adds one, so "image/png" becomes
        /// ".png". Because the initializer calls Add, a duplicate key here would throw when the
        /// class is first touched.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>
        {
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
            {"xgl/movie", "xmz"}
        };

        /// <summary>
        /// Extra signatures appended to the main sniffer after the library's Unfrequent and Common
        /// sets. The first argument becomes the extension returned on a match, with its case kept
        /// as written.
        /// </summary>
        private static readonly List<Record> CustomSignatures = new List<Record>
        {
            new Record("mp4", "00 00 00 18 66 74 79 70 69 73 6F 6D", 4),
            new Record("mp4", "00 00 00 18 66 74 79 70"),
            new Record("mp4", "00 00 00 20 66 74 79 70 69 73 6F 6D"),
            new Record("mp4", "00 00 00 20 66 74 79 70 69 73 6F 32"),
            new Record("mp4", "00 00 00 1C 66 74 79 70 6D 70 34 31"),
            new Record("mov", "00 00 00 14 66 74 79 70 71 74"),
            new Record("avi", "52 49 46 46 ?? ?? ?? ?? 41 56 49 20"),
            new Record("db", "53 51 4C 69 74 65 20 66 6F 72 6D 61 74 20 33 00"),
            new Record("RAF", "46 55 4a 49 46 49 4c 4d 43 43 44 2d 52 41 57"),
            new Record("mdb", "00 01 00 00 53 74 61 6E 64 61 72 64 20 4A 65 74 20 44 42"),
            new Record("X3F", "46 4F 56 62"),
            new Record("RAW", "49 49 55 00"),
            new Record("ORF", "49 49 52 53"),
            new Record("ORI", "49 49 52 4F"),
            new Record("MRW", "00 4D 52 4D"),
            new Record("MDC", "00 00 FF 1F"),
            new Record("RAW", "69 69 6B 85"),
            new Record("GPR", "49 49 2A 00"),
            new Record("RAW", "D0 09 C0 1A"),
            new Record("raw", "10 33 b0 57"),
            new Record("CRW", "49 49 1A 00"),

            //ARI
            new Record("ari", "41 52 52 49")
        };

        /// <summary>
        /// Signatures loaded only into the office sniffer, which is asked only when the main
        /// sniffer's first match is "doc". Every entry passes 512 as its third Record argument.
        /// </summary>
        private static readonly List<Record> CustomOfficeSignatures = new List<Record>
        {
            new Record("xls", "09 08 10 00 00 06 05 00", 512),
            new Record("xls", "FD FF FF FF 10", 512),
            new Record("xls", "FD FF FF FF 1F", 512),
            new Record("xls", "FD FF FF FF 23", 512),
            new Record("xls", "FD FF FF FF 28", 512),
            new Record("xls", "FD FF FF FF 29", 512),
            new Record("doc", "EC A5 C1 00", 512),
            new Record("ppt", "00 6E 1E F0", 512),
            new Record("ppt", "0F 00 E8 03", 512),
            new Record("ppt", "A0 46 1D F0", 512),
            new Record("ppt", "FD FF FF FF 0E 00 00 00", 512),
            new Record("ppt", "FD FF FF FF 1C 00 00 00", 512),
            new Record("ppt", "FD FF FF FF 43 00 00 00", 512),
            new Record("ppt", "FD FF FF FF ?? ?? 00 00 FE FF FF FF FD", 512)
        };

        /// <summary>
        /// Builds the sniffer on first read. The null check is not synchronised, so concurrent
        /// first reads may each build one.
        /// </summary>
        private static Sniffer MainSniffer
        {
            get
            {
                if (_mainSniffer == null)
                    InitializeMainSniffer();
                return _mainSniffer;
            }
        }

        /// <summary>
        /// Same lazy pattern as MainSniffer, for the office-only signature set.
        /// </summary>
        private static Sniffer OfficeSniffer
        {
            get
            {
                if (_officeSniffer == null)
                    InitializeOfficeSniffer();
                return _officeSniffer;
            }
        }

        /// <summary>
        /// Populates the main sniffer from three sources in sequence: the library's Unfrequent set,
        /// then its Common set, then CustomSignatures. Only the first entry Match returns is used
        /// later.
        /// </summary>
        private static void InitializeMainSniffer()
        {
            _mainSniffer = new Sniffer();
            _mainSniffer.Populate(FileTypes.Unfrequent);
            _mainSniffer.Populate(FileTypes.Common);
            _mainSniffer.Populate(CustomSignatures);
        }

        /// <summary>
        /// Holds only CustomOfficeSignatures, so its matches can only be xls, doc or ppt.
        /// </summary>
        private static void InitializeOfficeSniffer()
        {
            _officeSniffer = new Sniffer();
            _officeSniffer.Populate(CustomOfficeSignatures);
        }

        /// <summary>
        /// Recursively renames every folder below path, though not path itself, to a unique
        /// "RestoredFolder" name in its parent. Each subfolder's own children are processed before
        /// the subfolder is moved, so the path built for the recursive call still exists when it
        /// runs.
        /// </summary>
        public static async Task RenameFolders(string path)
        {
            await Task.Run(async () =>
            {
                var info = new ZlpDirectoryInfo(path);
                // Only direct children are listed here; deeper levels are reached through the
                // recursive call.
                var subfolders = info.GetDirectories("*", SearchOption.TopDirectoryOnly);

                foreach (var subfolder in subfolders)
                {
                    // Recursion happens before the MoveTo below, because after the move this path
                    // would no longer point at the folder.
                    await RenameFolders(subfolder.Parent.FullName + "\\" + subfolder.Name);
                    // The candidate name is always "RestoredFolder" in the same parent, so
                    // siblings rely on ResolveFolderUniquePath to get distinct targets.
                    var resultPath = FileSystemManager.ResolveFolderUniquePath(
                        subfolder.Parent.FullName + "\\" + "RestoredFolder");
                    subfolder.MoveTo(resultPath);
                }
            });
        }

        /// <summary>
        /// Collects the OriginalPath of every file in path and all of its subfolders. The directory
        /// walk runs on a thread-pool thread, and the result is materialised into a list after the
        /// await.
        /// </summary>
        public static async Task<List<string>> GetAllLockerFiles(string path)
        {
            var info = new ZlpDirectoryInfo(path);
            return (await Task.Run(() => info.GetFiles(SearchOption.AllDirectories)
                    .Select(f => f.OriginalPath)))
                .ToList();
        }

        /// <summary>
        /// Runs FindExtension on each path in order on a background thread, and reports progress
        /// after each file. The callback's return value is ignored. An empty list produces no
        /// callbacks.
        /// </summary>
        public static async Task FindAllExtensions(List<string> files, Func<string, int, int, CopyMoveProgressResult> callback)
        {
            await Task.Run(() =>
            {
                var counter = 0;

                foreach (var file in files)
                {
                    // counter is 1-based for the status text but the callback receives counter - 1
                    // and files.Count - 1. With 10 files, the third call shows 3 of 10 and passes
                    // 2 and 9.
                    counter++;
                    // FindExtension catches and logs its own failures, so one bad file does not
                    // stop the loop or skip its progress callback.
                    FindExtension(file);
                    callback.Invoke(
                        string.Format(Strings.ExtensionRestoreProgressStatus, counter, files.Count), counter - 1,
                        files.Count - 1);
                }
            });
        }

        /// <summary>
        /// Detects the type of one file and moves it to "Restored" plus the detected extension in
        /// its own folder. An empty result leaves the file untouched. Any exception, including a
        /// failed MIME lookup or move, is logged and swallowed.
        /// </summary>
        public static void FindExtension(string path)
        {
            try
            {
                var fileExtension = TryGettingFileExtension(path);

                if (string.IsNullOrWhiteSpace(fileExtension))
                    return;

                // fileExtension already carries its leading dot, so a PNG becomes "Restored.png".
                var fileName = $"Restored{fileExtension}";
                // The candidate is passed through FileSystemManager.ResolveUniquePath before the
                // move, since many files in one folder get the same "Restored" name.
                var resultPath = FileSystemManager.ResolveUniquePath(
                    IO.PathCombine(IO.GetParent(path), fileName));

                IO.MoveFile(path, resultPath);
            }
            catch (Exception ex)
            {
                EvriLix.Logging.MelranexLoggerInitializer.GetInstance().Error("Unable to restore file extension.", ex);
            }
        }

        /// <summary>
        /// Returns an extension with a leading dot, or an empty string for folders or when nothing
        /// is found. Signature matching is tried first; the urlmon and registry path runs only when
        /// no signature matched.
        /// </summary>
        private static string TryGettingFileExtension(string file)
        {
            if (IO.IsFolder(file))
                return String.Empty;

            byte[] header;
            var maxContent = 0;
            // maxContent receives the actual number of bytes requested, which may be below 4096
            // for small files and is reused as the buffer size for the urlmon call.
            header = GetFileHeader(file, out maxContent);

            //Looking among well, documented extensions
            var matches = MainSniffer.Match(header);
            var match = matches.FirstOrDefault();

            if (match != null)
            {
                // A "doc" hit is re-examined with the office signatures, which return xls, doc or
                // ppt and default to "doc".
                if (match == "doc")
                    match = CheckForOffice(header);

                // A "zip" hit is re-examined as a package so that container formats get their own
                // extension; otherwise it stays "zip".
                if (match == "zip")
                    match = CheckForContainer(file);

                // Sniffer results have no dot, so "pdf" becomes ".pdf"; a result already starting
                // with a dot is left alone.
                if (match[0] != '.')
                    match = "." + match;
                return match;
            }

            //Looking in the register, if there were no matched ones (this can get long, so this is a last thing as far as I see)
            var mimeType = GetMimeFromFile(file, header, maxContent);

            //Getting the extension from that mime type (first one, to be consistent)
            var extension = GetDefaultExtension(mimeType);

            // GetDefaultExtension already falls back to the table when the registry value is
            // missing, so this second call matters only when the registry returned a blank string.
            if (String.IsNullOrWhiteSpace(extension))
            {
                extension = GetExtensionFromList(mimeType);
            }

            // Registry values normally include the dot while table values do not; this normalises
            // both to a single leading dot.
            if (!String.IsNullOrEmpty(extension) && extension[0] != '.')
                extension = "." + extension;

            return extension ?? String.Empty;
        }

        /// <summary>
        /// Reads the first min(length, 4096) bytes of the file and reports that count through
        /// maxContent. A missing file throws FileNotFoundException, and an empty file yields a
        /// zero-length buffer.
        /// </summary>
        private static byte[] GetFileHeader(string file, out int maxContent)
        {
            if (!IO.FileExists(file))
                throw new FileNotFoundException(file + " not found");

            // The length is clamped to MaxContentLength before the cast to int, so the cast applies
            // to at most 4096. The same count is later passed to the Windows lookup as the
            // buffer size.
            maxContent = (int)Math.Min(IO.FileInfo(file).Length, MaxContentLength);

            var fs = IO.Open(file, FileMode.Open, FileAccess.Read);

            var buffer = new byte[maxContent];
            fs.Read(buffer, 0, maxContent);
            fs.Close();
            return buffer;
        }

        /// <summary>
        /// Narrows a generic "doc" match using OfficeSniffer. When nothing matches, "doc" is kept
        /// so the caller never loses its earlier result.
        /// </summary>
        private static string CheckForOffice(byte[] header)
        {
            var matches = OfficeSniffer.Match(header);
            return matches.FirstOrDefault() ?? "doc";
        }

        /// <summary>
        /// Returns the extension of a matching container type, or "zip" when the package opens but
        /// no part matches, or when opening fails with FileFormatException. Other exceptions from
        /// Package.Open propagate to FindExtension.
        /// </summary>
        private static string CheckForContainer(string path)
        {
            var extension = "zip";

            // Opened as an Open Packaging Conventions package. A plain zip without package
            // metadata cannot be opened this way and keeps the "zip" result.
            try
            {
                using (var package = Package.Open(path, FileMode.Open, FileAccess.Read))
                {
                    // Parts are checked in the order the package returns them, and the loop stops
                    // at the first part whose top-level folder matches a known container type.
                    var parts = package.GetParts();
                    foreach (var part in parts)
                    {
                        // Part URIs start with a slash, so splitting "/word/document.xml" gives
                        // "", "word", "document.xml", and index 1 is the top-level folder name
                        // "word".
                        var folder = part.Uri.ToString().Split('/')[1];
                        // CheckWithFileTypes resets extension to "zip" on every miss, so a failed
                        // comparison cannot leave a stale value from an earlier part.
                        if (CheckWithFileTypes(folder, out extension))
                            break;
                    }
                }
            }
            catch (FileFormatException)
            {
                extension = "zip";
            }

            return extension;
        }

        /// <summary>
        /// Asks urlmon to sniff a MIME type from the header bytes. The file path is passed as the
        /// URL hint, with no proposed type and no flags. A non-zero HRESULT is raised as an
        /// exception.
        /// </summary>
        private static string GetMimeFromFile(string file, byte[] header, int maxContent)
        {
            var result = FindMimeFromData(IntPtr.Zero, file, header, maxContent, null, 0, out var mimePtr, 0);

            if (result != 0)
                throw Marshal.GetExceptionForHR(result);

            // The returned string is allocated by the callee with the COM task allocator, so it is
            // copied into a managed string first and then released with FreeCoTaskMem.
            var mimeType = Marshal.PtrToStringUni(mimePtr);
            Marshal.FreeCoTaskMem(mimePtr);
            return mimeType;
        }

        /// <summary>
        /// Looks up the MIME type under HKEY_CLASSES_ROOT\MIME\Database\Content Type and returns
        /// its Extension value. When the key or the value is absent, the built-in table is used
        /// instead.
        /// </summary>
        private static string GetDefaultExtension(string mimeType)
        {
            var key = Registry.ClassesRoot.OpenSubKey("MIME\\Database\\Content Type\\" + mimeType);

            var result = key?.GetValue("Extension");

            if (result == null)
                return GetExtensionFromList(mimeType);
            
            return result.ToString();
        }

        /// <summary>
        /// Returns an empty string rather than null for unknown MIME types, so callers can test
        /// with IsNullOrEmpty.
        /// </summary>
        private static string GetExtensionFromList(string mimeType)
        {
            MimeTypes.TryGetValue(mimeType, out var extension);
            return extension ?? String.Empty;
        }

        /// <summary>
        /// Compares the folder name with each ContainerFileTypes value's display name, using a
        /// case-sensitive comparison. On the first match it outputs that value's description as the
        /// extension and returns true; otherwise it outputs "zip" and returns false.
        /// </summary>
        private static bool CheckWithFileTypes(string folder, out string extension)
        {
            extension = "zip";
            foreach (var item in EnumExtensions.GetValues<ContainerFileTypes>())
            {
                if (folder == item.ToDisplayName())
                {
                    extension = item.ToDescription();
                    return true;
                }
            }
            return false;
        }
    }
}
