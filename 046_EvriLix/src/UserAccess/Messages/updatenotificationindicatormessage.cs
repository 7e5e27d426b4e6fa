/*
 * A message object that carries one NotificationUiIndicator value, which can still be changed
 * after construction.
 */
using EvriLix.Data.Client.Enums;
using EvriLix.FileExplorer.Enums;

namespace EvriLix.UserAccess.Messages
{
    public class UpdateNotificationIndicatorMessage
    {
        public NotificationUiIndicator Indicator { get; set; }

        public UpdateNotificationIndicatorMessage(NotificationUiIndicator indicator)
        {
            Indicator = indicator;
        }
    }
}
