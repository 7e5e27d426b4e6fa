/*
 * Checks JSON, given as bytes or text, against a JSON Schema and flattens every failing node of
 * the evaluation tree into a flat array of error records. Both public overloads parse the input
 * and share one private routine. That routine evaluates with hierarchical output, then walks the
 * result tree to collect each node that carries errors. Valid input yields an empty array rather
 * than null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Json.Schema;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Services;

internal class JsonValidator : IJsonValidator
{
    public JsonSchemaValidationError[] Validate(byte[] json, string jsonSchema)
    {
        // The root element only stays usable while the document is alive, so validation finishes
        // inside this using scope before the document is disposed.
        using var document = JsonDocument.Parse(json);
        return Validate(document.RootElement, jsonSchema);
    }

    public JsonSchemaValidationError[] Validate(string json, string jsonSchema)
    {
        using var document = JsonDocument.Parse(json);
        return Validate(document.RootElement, jsonSchema);
    }

    private static JsonSchemaValidationError[] Validate(JsonElement rootElement, string jsonSchema)
    {
        // The schema text is parsed on every call. RequireFormatValidation makes "format" keywords
        // fail validation instead of acting only as annotations.
        var schemaValidationResult = JsonSchema
            .FromText(jsonSchema)
            .Evaluate(
                instance: rootElement,
                options: new EvaluationOptions
                {
                    OutputFormat = OutputFormat.Hierarchical,
                    RequireFormatValidation = true
                });

        if (schemaValidationResult.IsValid)
        {
            return [];
        }

        // One evaluation node can hold several keyword errors. Each keyword/message pair becomes
        // its own record and shares that node's evaluation path and instance location.
        var errors = GetSchemaErrors(schemaValidationResult);

        var validationErrors = new List<JsonSchemaValidationError>();

        foreach (var error in errors)
        {
            if (error.Errors == null)
            {
                continue;
            }

            foreach (var errorPair in error.Errors)
            {
                validationErrors.Add(
                    new JsonSchemaValidationError
                    {
                        EvaluationPath = error.EvaluationPath.ToString(),
                        Location = error.InstanceLocation.ToString(),
                        Attribute = errorPair.Key,
                        Error = errorPair.Value
                    });
            }
        }

        return validationErrors.ToArray();
    }

    /// <summary>
    /// Depth-first walk that uses an explicit stack instead of recursion. It yields only nodes with
    /// a non-empty error dictionary. Children are pushed in order and popped in reverse, so sibling
    /// errors come out last-first.
    /// </summary>
    private static IEnumerable<EvaluationResults> GetSchemaErrors(EvaluationResults root)
    {
        var stack = new Stack<EvaluationResults>();
        stack.Push(root);

        while (stack.Count > 0)
        {
            var popped = stack.Pop();

            if (popped.Errors is {} errors && errors.Count > 0)
            {
                yield return popped;
            }

            if (popped.Details != null)
            {
                foreach (var child in popped.Details)
                {
                    stack.Push(child);
                }
            }
        }
    }
}
