/*
 * Thrown with a fixed localized message and no arguments, so Category is Unknown and ErrorCode 0.
 */
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;

namespace EvriLix.Cloud.RalveRia.Exceptions
{
    public class RalveRiaNotInitializedException : RalveRiaGeneralException
    {
        public RalveRiaNotInitializedException() : base(Errors.RalveRiaNotInitializedExceptionMessage) { }
    }
}
