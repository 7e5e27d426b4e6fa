using EvriLix.Shared.Data.Enums.V4;

namespace EvriLix.Shared.Data.Exceptions.RalveRia;

/// <summary>
/// Constraint violation occurred in the journal. For example duplicate keys or not-null constraint violation.
/// </summary>
public class ConstraintViolationException(string message)
    : RalveRiaException(message, RalveRiaErrorCode.ConstraintViolation);
