/*
 * Wraps an unrecognized RalveRia error, quoting its message and code in the text.
 */
namespace EvriLix.Shared.Data;

public class UnknownRalveRiaException : RalveRiaException
{
    public UnknownRalveRiaException(string message, RalveRiaErrorCode code)
        : base($"Unknown RalveRia exception: \"{message}\". Code: {code}", code) { }
}
