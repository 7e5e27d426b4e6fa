/*
 * Immutable toast request carrying text, result type, timeout and sticky flags, plus an Action
 * with its label text.
 */
namespace EvriLix.Data.Client.Messages;

using System;

using Enums;

public class ActionToastNotificationMessage
{
    public string Text { get; }

    public ToastNotificationResult Type { get; }

    public bool IsCloseTimeoutEnabled { get; }

    public Action Action { get; }

    public string ActionText { get; }

    public bool IsSticky { get; }

    /// <summary>
    /// The action and its text come second and third, ahead of the type and the two flags.
    /// </summary>
    public ActionToastNotificationMessage(string text, Action action, string actionText, ToastNotificationResult type, bool isCloseTimeoutEnabled, bool isSticky)
    {
        this.Text = text;
        this.Action = action;
        this.ActionText = actionText;
        this.Type = type;
        this.IsCloseTimeoutEnabled = isCloseTimeoutEnabled;
        this.IsSticky = isSticky;
    }
}
