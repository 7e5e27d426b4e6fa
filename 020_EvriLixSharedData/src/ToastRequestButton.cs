using System.Collections.Generic;

namespace EvriLix.Shared.Data;

/// <summary>Button on an interactive toast.</summary>
public sealed record ToastRequestButton(string Label, IReadOnlyDictionary<string, string> ActivationArgs);
