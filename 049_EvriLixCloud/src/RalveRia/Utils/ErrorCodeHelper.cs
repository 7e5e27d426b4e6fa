/*
 * Splits a native error code into a category and a type, and converts categories between the
 * native and app enums. A code is read as category times 100000 plus type, so 800018 splits into
 * category 8 and type 18. The split is accepted only when 8 is a defined RalveRiaErrorCategory
 * value.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using EvriLix.Core.Communication.Enums;
using EvriLix.Data.Enums;

namespace EvriLix.Cloud.RalveRia.Utils
{
    internal static class ErrorCodeHelper
    {
        private const int CATEGORY_OFFSET = 100000;
        
        public static bool TryParseErrorCode(int errorCode, out RalveRiaErrorCategory category, out int errorType)
        {
            category = RalveRiaErrorCategory.Unknown;
            errorType = 0;
            try
            {
                // Integer division truncates toward zero, so a negative code gives a zero or
                // negative category, which parses only if the enum defines that value.
                int errorCategory = errorCode / CATEGORY_OFFSET;

                if (!System.Enum.IsDefined(typeof(RalveRiaErrorCategory), errorCategory))
                {
                    return false;
                }

                category = (RalveRiaErrorCategory)errorCategory;
                errorType = errorCode % CATEGORY_OFFSET;

                return true;
            }
            
            catch
            {
                // Any exception, such as one from Enum.IsDefined, returns false and leaves
                // category as Unknown and errorType as 0.
                return false;
            }
        }

        /// <summary>
        /// Same category check as TryParseErrorCode, without computing the type.
        /// </summary>
        public static bool TryGetErrorCategory(int errorCode, out RalveRiaErrorCategory category)
        {
            category = RalveRiaErrorCategory.Unknown;
            try
            {
                int errorCategory = errorCode / CATEGORY_OFFSET;

                if (!System.Enum.IsDefined(typeof(RalveRiaErrorCategory), errorCategory))
                {
                    return false;
                }

                category = (RalveRiaErrorCategory)errorCategory;

                return true;
            }
            catch
            {
                return false;
            }
        }


        public static ErrorCategoryEnum ConvertToNlSyncErrorCategory(RalveRiaErrorCategory errorCategory)
        {
            // Only External, LocalFileSystem, Metadatum and Kms get a specific app category; every
            // other category, and any undefined value, becomes Unknown.
            return errorCategory switch
            {
                RalveRiaErrorCategory.External => ErrorCategoryEnum.Api,
                RalveRiaErrorCategory.LocalFileSystem => ErrorCategoryEnum.Locker,
                RalveRiaErrorCategory.Metadatum => ErrorCategoryEnum.Database,
                RalveRiaErrorCategory.Kms => ErrorCategoryEnum.Kms,
                RalveRiaErrorCategory.Unknown => ErrorCategoryEnum.Unknown,
                RalveRiaErrorCategory.Authentication => ErrorCategoryEnum.Unknown,
                RalveRiaErrorCategory.DevError => ErrorCategoryEnum.Unknown,
                RalveRiaErrorCategory.HttpError => ErrorCategoryEnum.Unknown,
                RalveRiaErrorCategory.HttpParsingError => ErrorCategoryEnum.Unknown,
                RalveRiaErrorCategory.OperationNotComplete => ErrorCategoryEnum.Unknown,
                _ => ErrorCategoryEnum.Unknown
            };
        }
        public static RalveRiaErrorCategory ConvertToRalveRiaErrorCategory(ErrorCategoryEnum errorCategory)
        {
            // This is not the inverse of the method above for unmatched values: Unknown maps to
            // Unknown there but comes back here as HttpError, as does every app category besides
            // Api, Locker, Database and Kms.
            return errorCategory switch
            {
                ErrorCategoryEnum.Api => RalveRiaErrorCategory.External,
                ErrorCategoryEnum.Locker => RalveRiaErrorCategory.LocalFileSystem,
                ErrorCategoryEnum.Database => RalveRiaErrorCategory.Metadatum,
                ErrorCategoryEnum.Kms => RalveRiaErrorCategory.Kms,
                _ => RalveRiaErrorCategory.HttpError
            };
        }
    }
}
