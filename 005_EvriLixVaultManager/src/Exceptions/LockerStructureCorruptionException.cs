/*
 * Exception for a locker whose structure is invalid, carrying either a plain message or an array
 * of JSON schema validation errors that the overridden Message appends below the base text.
 */
using EvriLix.Shared.Data;

namespace EvriLix.VaultManager.Exceptions;

public class LockerStructureCorruptionException : Exception
{
    public LockerStructureCorruptionException(string message)
        : base(message)
    {
        Errors = [];
    }

    public LockerStructureCorruptionException(JsonSchemaValidationError[] validationErrors)
        : base("Json validation errors for a locker were detected. ")
    {
        Errors = validationErrors;
    }

    public JsonSchemaValidationError[] Errors { get; private set; }

    public override string Message
    {
        get
        {
            if (Errors.Length == 0)
            {
                return base.Message;
            }

            // Each error is turned into text by its ToString and the errors are joined one per
            // line.
            return base.Message + $". Json schema validation errors:\n{string.Join('\n', Errors)}";
        }
    }
}
