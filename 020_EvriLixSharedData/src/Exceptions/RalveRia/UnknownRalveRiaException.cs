/*
 * Keeps the given code on the exception and wraps the original text in quotes, with the code's
 * name appended after it.
 */
using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

public class UnknownRalveRiaException : RalveRiaException
{
    public UnknownRalveRiaException(string message, RalveRiaErrorCode code)
        : base($"Unknown RalveRia exception: \"{message}\". Code: {code}", code) { }
}
