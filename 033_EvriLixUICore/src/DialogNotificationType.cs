/*
 * Names the two severities a dialog notification can carry: warning and error.
 */
namespace EvriLix.UI.Core;

public enum DialogNotificationType
{
    Warning,
    Error,
}
