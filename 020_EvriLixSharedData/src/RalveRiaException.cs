using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Base for errors carrying an RalveRia error code. Handlers can catch this type and branch on Code.
/// </summary>
public abstract class RalveRiaException : Exception
{
    protected RalveRiaException(string message, RalveRiaErrorCode code) : base(message)
    {
        Code = code;
    }

    /// <summary>
    /// Wrapping an inner exception always sets Code to Unknown.
    /// </summary>
    protected RalveRiaException(string message, Exception innerException) : base(message, innerException)
    {
        Code = RalveRiaErrorCode.Unknown;
    }

    public RalveRiaErrorCode Code { get; init; }
}
