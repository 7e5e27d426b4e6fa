/*
 * Declares how Windows toast notifications are shown, plus the string keys and tags used for toast
 * actions.
 */
using Windows.UI.Notifications;

namespace EvriLix.Core;

internal interface IWindowsToastSender
{
    void Show(ToastNotification notification);
}

internal static class WindowsToastConstants
{
    public const string ACTION_TYPE_KEY = "action";

    public const string OPEN_ACTION = "open";

    #region "Action tags"

    public const string UPDATE_TAG = "evrilix_update_tag";
    public const string FEEDBACK_TAG = "evrilix_feedback_tag";
    #endregion
}
