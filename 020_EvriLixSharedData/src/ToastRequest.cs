/*
 * Describes a toast by title, description, activation arguments and a list of buttons.
 */
using System.Collections.Generic;

namespace EvriLix.Shared.Data;

/// <summary>
/// Toast payload with activation arguments and optional buttons.
/// </summary>
public sealed record ToastRequest(
    string Title,
    string Description,
    IReadOnlyDictionary<string, string> ActivationArgs,
    IReadOnlyList<ToastRequestButton> Buttons)
{
    /// <summary>
    /// Form for toasts without buttons; it passes an empty array, so Buttons is not null when this
    /// constructor is used.
    /// </summary>
    public ToastRequest(string Title, string Description, IReadOnlyDictionary<string, string> ActivationArgs)
        : this(Title, Description, ActivationArgs, System.Array.Empty<ToastRequestButton>())
    {
    }
}
