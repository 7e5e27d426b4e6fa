using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Requested feature has not been implemented in RalveRia.
/// This is usually a bug with RalveRia. This exception is returned for example when requested cryptor is not
/// implemented and RalveRia doesn't know how to work with it. Specific database index might be missing or might use
/// unsupported version - this is a bug with RalveRia that the caller has to deal with but there are also many other cases.
/// </summary>
public class RalveRiaNotImplementedException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.NotImplemented);
