/*
 * Message carrying a NotificationUiIndicator. Unlike the other messages, its Indicator can be
 * reassigned.
 */
using EvriLix.Data.Client.Enums;

namespace EvriLix.ShareUI.Messages;

public class UpdateNotificationIndicatorMessage
{
    public UpdateNotificationIndicatorMessage(NotificationUiIndicator indicator)
    {
        Indicator = indicator;
    }

    public NotificationUiIndicator Indicator { get; set; }
}
