/*
 * Carries the settings for handling one exception: the message to show, its severity and which
 * reactions to trigger. Every property except WriteToLog and ExceptionSourceType must be set in
 * the object initializer.
 */
using System;

namespace EvriLix.Shared.Data;

#pragma warning disable CA1051
public class ExceptionHandlerOptions
{
    /// <summary>
    /// Defaults to true when the initializer leaves it out.
    /// </summary>
    public bool WriteToLog { get; init; } = true;

    public required string DisplayMessage { get; init; }

    public required bool SendBugReport { get; init; }

    public required bool ShowNotification { get; init; }

    public required bool ShowCrashHandler { get; init; }

    public required ExceptionSeverity Severity { get; init; }

    /// <summary>
    /// This is the only property with a setter, so it can be filled in after the object is built.
    /// </summary>
    public Type? ExceptionSourceType { get; set; }
}
#pragma warning restore CA1051
