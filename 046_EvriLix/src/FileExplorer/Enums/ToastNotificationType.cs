/*
 * The four kinds a toast notification can have; Success is the default value.
 */
namespace EvriLix.FileExplorer.Enums
{
    public enum ToastNotificationType
    {
        Success,
        Error,
        Warning,
        Info
    }
}
