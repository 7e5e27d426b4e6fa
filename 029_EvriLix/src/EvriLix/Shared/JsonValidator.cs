/*
 * Validates a JSON payload, given as UTF-8 bytes or as a string, against a JSON Schema given as
 * text, and returns each failure as a flat record. Both public overloads parse the payload and
 * pass its root element to one private routine. That routine evaluates the schema with
 * hierarchical output and format checks required. When the result is invalid, it walks the result
 * tree and turns every keyword-to-message pair into one record carrying the evaluation path and
 * the instance location.
 */
using System.Collections.Generic;
using System.Text.Json;
using Json.Schema;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

internal class JsonValidator : IJsonValidator
{
    public JsonSchemaValidationError[] Validate(byte[] json, string jsonSchema)
    {
        using JsonDocument document = JsonDocument.Parse(json);
        return Validate(document.RootElement, jsonSchema);
    }

    public JsonSchemaValidationError[] Validate(string json, string jsonSchema)
    {
        using JsonDocument document = JsonDocument.Parse(json);
        return Validate(document.RootElement, jsonSchema);
    }

    private static JsonSchemaValidationError[] Validate(JsonElement rootElement, string jsonSchema)
    {
        EvaluationResults result = JsonSchema
            .FromText(jsonSchema)
            .Evaluate(rootElement, new EvaluationOptions
            {
                OutputFormat = OutputFormat.Hierarchical,
                RequireFormatValidation = true
            });

        if (result.IsValid)
        {
            // A valid result gives an empty array, never null.
            return [];
        }

        IEnumerable<EvaluationResults> schemaErrors = GetSchemaErrors(result);
        List<JsonSchemaValidationError> errors = [];

        foreach (EvaluationResults error in schemaErrors)
        {
            if (error.Errors is null)
            {
                continue;
            }

            foreach (KeyValuePair<string, string> item in error.Errors)
            {
                errors.Add(new JsonSchemaValidationError
                {
                    EvaluationPath = error.EvaluationPath.ToString(),
                    Location = error.InstanceLocation.ToString(),
                    Attribute = item.Key,
                    Error = item.Value,
                });
            }
        }

        return [..errors];
    }

    private static IEnumerable<EvaluationResults> GetSchemaErrors(EvaluationResults root)
    {
        // This is an iterative depth-first walk: children are pushed in order and so are visited
        // in reverse, and a node's children are still walked when the node itself has errors.
        var stack = new Stack<EvaluationResults>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var popped = stack.Pop();
            if (popped.Errors is { Count: > 0 })
                yield return popped;

            if (popped.Details is not null)
                foreach (EvaluationResults detail in popped.Details)
                    stack.Push(detail);
        }
    }
}
