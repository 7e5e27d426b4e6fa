/*
 * RalveRia error tagged with the ConstraintViolation code; NameTooLongException derives from it.
 */
namespace EvriLix.Shared.Data;

public class ConstraintViolationException : RalveRiaException
{
    public ConstraintViolationException(string message)
        : base(message, RalveRiaErrorCode.ConstraintViolation) { }
}
