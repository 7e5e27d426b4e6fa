using System.Diagnostics.CodeAnalysis;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Exceptions
{
    /// <summary>
    /// Wraps an error returned by the core, keeping its code so the base class can derive a
    /// category.
    /// </summary>
    [SuppressMessage("Major Code Smell", "S4220:Exceptions should provide standard constructors",
        Justification = "Not needed")]
    [SuppressMessage("Minor Code Smell", "S110:Inheritance tree of classes should not be too deep",
        Justification = "Cannot avoid this issue.")]
    public class RalveRiaResultErrorException : RalveRiaGeneralException
    {
        /// <summary>
        /// For example, method "GetLockersList" with core message "x" gives "RalveRia returned error
        /// `x` when calling method `GetLockersList`.".
        /// </summary>
        public RalveRiaResultErrorException(string methodName, ErrorInfo ralveRiaError) : base(
            $"RalveRia returned error `{ralveRiaError.Message}` when calling method `{methodName}`.",
            ralveRiaError.Code)
        {
        }
    }
}
