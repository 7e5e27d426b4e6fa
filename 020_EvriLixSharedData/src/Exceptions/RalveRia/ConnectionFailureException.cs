using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Represents a connection error when trying to communicate with a remote server and did not receive a response.
/// </summary>
public class ConnectionFailureException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.ConnectionFailure);
