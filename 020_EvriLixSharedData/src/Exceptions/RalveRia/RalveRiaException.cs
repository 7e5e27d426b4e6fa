using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Thrown when an error is reported in RalveRia.
/// </summary>
public abstract class RalveRiaException : Exception
{
    /// <summary>
    /// Code comes from the core's reported error.
    /// </summary>
    protected RalveRiaException(string message, RalveRiaErrorCode code)
        : base(message) =>
        Code = code;

    /// <summary>
    /// Wrapping an inner exception always sets the code to Unknown.
    /// </summary>
    protected RalveRiaException(string message, Exception? innerException)
        : base(message, innerException) =>
        Code = RalveRiaErrorCode.Unknown;

    /// <summary>
    /// Init lets an object initializer override the constructor's code.
    /// </summary>
    public RalveRiaErrorCode Code { get; init; }
}
