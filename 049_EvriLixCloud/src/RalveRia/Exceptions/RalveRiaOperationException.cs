/*
 * Message-only subtype of RalveRiaGeneralException: through the base message constructor its
 * Category is always Unknown and its ErrorCode 0, with no inner-exception constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Cloud.RalveRia.Exceptions
{
    [SuppressMessage("Major Code Smell", "S4220:Exceptions should provide standard constructors", Justification = "Not needed")]
    [SuppressMessage("Minor Code Smell", "S110:Inheritance tree of classes should not be too deep", Justification = "Cannot avoid this issue.")]
    public class RalveRiaOperationException : RalveRiaGeneralException
    {
        public RalveRiaOperationException(string message) : base(message)
        {
        }
    }
}
