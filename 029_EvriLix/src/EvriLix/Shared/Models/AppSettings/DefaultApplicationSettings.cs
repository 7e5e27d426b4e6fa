namespace EvriLix.Shared.Models.AppSettings;

/// <summary>
/// Adds nothing to ApplicationSettings; it is a separate type with the same defaults.
/// </summary>
internal class DefaultApplicationSettings : ApplicationSettings;
