/*
 * Exception that carries a RalveRiaErrorCategory and a numeric error code beside its message.
 * Constructors without a code set Unknown and 0. Constructors given only a code derive the
 * category through ErrorCodeHelper.TryGetErrorCategory. Constructors given both store them as
 * passed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Data.Enums;

namespace EvriLix.Cloud.RalveRia.Exceptions
{
    [SuppressMessage("Minor Code Smell", "S110:Inheritance tree of classes should not be too deep", Justification = "Cannot avoid this issue.")]
    public class RalveRiaGeneralException : Exception
    {
        public RalveRiaErrorCategory Category { get; }

        public int ErrorCode { get; }

        public RalveRiaGeneralException(string message) : base(message)
        {
            Category = RalveRiaErrorCategory.Unknown;
            ErrorCode = 0;
        }

        public RalveRiaGeneralException(string message, Exception innerException) : base(message, innerException)
        {
            Category = RalveRiaErrorCategory.Unknown;
            ErrorCode = 0;
        }

        public RalveRiaGeneralException(string message, int errorCode) : base(message)
        {
            // The bool from TryGetErrorCategory is ignored, so for an unrecognized code Category
            // is whatever that method writes to its out parameter.
            ErrorCodeHelper.TryGetErrorCategory(errorCode, out var category);
            Category = category;
            ErrorCode = errorCode;
        }

        public RalveRiaGeneralException(string message, int errorCode, Exception innerException) : base(message,
            innerException)
        {
            ErrorCodeHelper.TryGetErrorCategory(errorCode, out var category);
            Category = category;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The category is stored as given and is not checked against the code.
        /// </summary>
        public RalveRiaGeneralException(string message, RalveRiaErrorCategory category, int errorCode) : base(message)
        {
            Category = category;
            ErrorCode = errorCode;
        }

        public RalveRiaGeneralException(string message, RalveRiaErrorCategory category, int errorCode, Exception innerException) : base(message, innerException)
        {
            Category = category;
            ErrorCode = errorCode;
        }
    }
}
