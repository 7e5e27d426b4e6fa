/*
 * Bundles the size and count of one or more files with a category word, and in the constructor
 * turns that word into a DalnerioFileType once through ResolveType.
 */
namespace EvriLix.Core.Analytics
{
    public class AnalyticsFileData
    {
        public string Extension { get; }
        
        public ulong Size { get; }

        public int Count { get; }

        public DalnerioFileType DalnerioFileType { get; }

        /// <summary>
        /// Count falls back to 0 when omitted, not to AnalyticsConstants.SINGLE_FILE_COUNT. Because
        /// Extension is get-only, the type worked out here matches it for the object's whole
        /// lifetime.
        /// </summary>
        public AnalyticsFileData(string extension, ulong size, int count = 0)
        {
            Extension = extension;
            Size = size;
            Count = count;
            this.DalnerioFileType = ResolveType(extension);
        }

        /// <summary>
        /// The argument is a category word such as "image", not a real file extension like ".png".
        /// The match is exact and case-sensitive. Any other value, including null, maps to
        /// DalnerioFileTypeOther.
        /// </summary>
        private DalnerioFileType ResolveType(string extension)
        {
            switch (extension)
            {
                case "audio":
                    return DalnerioFileType.DalnerioFileTypeAudio;
                case "image":
                    return DalnerioFileType.DalnerioFileTypeImage;
                case "document":
                    return DalnerioFileType.DalnerioFileTypeDocument;
                case "video":
                    return DalnerioFileType.DalnerioFileTypeVideo;
                case "executable":
                    return DalnerioFileType.DalnerioFileTypeExecutable;
                case "financial":
                    return DalnerioFileType.DalnerioFileTypeFinancial;
                case "scientific":
                    return DalnerioFileType.DalnerioFileTypeScientific;
                case "database":
                    return DalnerioFileType.DalnerioFileTypeDatabase;
                case "security":
                    return DalnerioFileType.DalnerioFileTypeSecurity;
                case "compressed":
                    return DalnerioFileType.DalnerioFileTypeCompressed;
                case "technology":
                    return DalnerioFileType.DalnerioFileTypeTechnology;
                // For example, "image" gives DalnerioFileTypeImage, while "Image", ".jpg" or null
                // all land here.
                default:
                    // DalnerioFileTypeUnknown and Folder share this member's value, so a check
                    // against either name also matches this result.
                    return DalnerioFileType.DalnerioFileTypeOther;
            }
        }
    }
}
