/*
 * Validates JSON, as text or bytes, against a schema string and returns the validation errors.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IJsonValidator
{
    JsonSchemaValidationError[] Validate(string json, string jsonSchema);

    JsonSchemaValidationError[] Validate(byte[] json, string jsonSchema);
}
