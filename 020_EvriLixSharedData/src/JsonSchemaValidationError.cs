namespace EvriLix.Shared.Data;

/// <summary>
/// One schema validation failure, locating the failing keyword and the instance position
/// separately.
/// </summary>
public record JsonSchemaValidationError
{
    public required string EvaluationPath { get; init; }
    public required string Location { get; init; }
    public required string Attribute { get; init; }
    public required string Error { get; init; }
}
