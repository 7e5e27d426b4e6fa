/*
 * Holds string constants for toast notification arguments: an action key with its open value, and
 * two tags.
 */
namespace EvriLix.Core.Constants;

internal static class WindowsToastConstants
{
    public const string ACTION_TYPE_KEY = "action";
    public const string OPEN_ACTION = "open";

    public const string UPDATE_TAG = "evrilix_update_tag";
    public const string FEEDBACK_TAG = "evrilix_feedback_tag";
}
