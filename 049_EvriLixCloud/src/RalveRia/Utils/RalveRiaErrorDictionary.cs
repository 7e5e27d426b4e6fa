/*
 * Maps exact native error codes to localized user messages, falling back to a generic
 * unexpected-error message for any code not listed.
 */
using EvriLix.Data.Languages;

using System.Collections.Generic;

namespace EvriLix.Cloud.RalveRia.Utils
{
    public static class RalveRiaErrorDictionary
    {
        /// <summary>
        /// Keys follow ErrorCodeHelper's layout of category times 100000 plus type, so 901004 is
        /// category 9, type 1004. Many codes share one message, and only exact keys match: 800019
        /// lies between listed neighbours but is not present, so it gets the fallback. The Strings
        /// values are read once, when this static field is initialized, and the stored strings are
        /// returned from then on.
        /// </summary>
        private static readonly Dictionary<int, string> _errorMessages = new Dictionary<int, string>
        {
            { 400002, Strings.CouldntSyncErrorTryAgainOrContactSupport },
            { 400003, Strings.CouldntSyncErrorTryAgainOrContactSupport },
            { 400004, Strings.CouldntSyncErrorTryAgainOrContactSupport },
            { 400073, Strings.CouldntSyncErrorTryAgainOrContactSupport },
            { 400074, Strings.CouldntSyncErrorTryAgainOrContactSupport },
            { 400110, Strings.CouldntSyncErrorTryAgainOrContactSupport },

            { 504408, Strings.LostConnectionSyncError },
            { 504503, Strings.LostConnectionSyncError },
            { 504999, Strings.LostConnectionSyncError },

            { 702020, Strings.AccessNotAllowedSyncError },
            { 702024, Strings.AccessNotAllowedSyncError },

            { 704000, Strings.CouldntSyncErrorTryAgain },

            { 706000, Strings.UnsupportedFilesystemError }, // Unsupported file system
            { 707004, Strings.DirectoryDoesntExistError },

            { 800010, Strings.CouldntSyncErrorTryAgain },
            { 800011, Strings.CouldntSyncErrorTryAgain },
            { 800012, Strings.CouldntSyncErrorTryAgain },
            { 800013, Strings.CouldntSyncErrorTryAgain },
            { 800014, Strings.CouldntSyncErrorTryAgain },
            { 800015, Strings.CouldntSyncErrorTryAgain },
            { 800016, Strings.CouldntSyncErrorTryAgain },
            { 800017, Strings.CouldntSyncErrorTryAgain },
            { 800018, Strings.SymlinksNotSupportedSyncError },
            { 800020, Strings.SymlinksNotSupportedSyncError },
            { 800021, Strings.CouldntSyncErrorTryAgain },
            { 800022, Strings.CouldntSyncErrorTryAgain },
            { 800030, Strings.CouldntSyncErrorTryAgain },
            { 800031, Strings.CouldntSyncErrorTryAgain },
            { 800040, Strings.CouldntSyncErrorTryAgain },
            { 800041, Strings.CouldntSyncErrorTryAgain },
            { 800050, Strings.CouldntSyncErrorTryAgain },
            { 800060, Strings.CouldntSyncErrorTryAgain },
            { 800061, Strings.CouldntSyncErrorTryAgain },
            { 800062, Strings.CouldntSyncErrorTryAgain },
            { 800063, Strings.CouldntSyncErrorTryAgain },
            { 800064, Strings.CouldntSyncErrorTryAgain },
            { 800065, Strings.CouldntSyncErrorTryAgain },
            { 800066, Strings.CouldntSyncErrorTryAgain },

            { 901000, Strings.CouldntUploadSyncError },
            { 901004, Strings.StorageIsFullSyncError },
            { 901005, Strings.CouldntUploadSyncError },
            { 901006, Strings.DownloadSyncError }
        };

        /// <summary>
        /// The lookup is a single probe on the exact code and does no category check of its own, so
        /// its callers in RalveRiaErrorHelper reject code 0 and undefined or Unknown categories
        /// first.
        /// </summary>
        public static string GetErrorMessage(int errorCode)
        {
            if (_errorMessages.TryGetValue(errorCode, out string message))
            {
                return message;
            }
            
            // Reached for 0, for negative codes and for any unlisted code, such as 800019.
            return Strings.UnexpectedSyncError;
        }
    }
}
