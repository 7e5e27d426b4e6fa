/*
 * Immutable toast request tied to a locker: text, result type, timeout flag, locker Guid and a
 * close-button flag.
 */
using System;
using EvriLix.Data.Client.Enums;

namespace EvriLix.Data.Client.Messages
{
    public class ToastNotificationWithLockerIdMessage
    {
        public string Text { get; }

        public ToastNotificationResult Type { get; }

        public bool IsCloseTimeoutEnabled { get; }

        public Guid LockerId { get; }

        public bool WithCloseButton { get; }

        /// <summary>
        /// withCloseButton is optional and defaults to true, so callers must pass false to turn it
        /// off.
        /// </summary>
        public ToastNotificationWithLockerIdMessage(string text, ToastNotificationResult type, bool isCloseTimeoutEnabled, Guid lockerId, bool withCloseButton = true)
        {
            this.Text = text;
            this.Type = type;
            this.IsCloseTimeoutEnabled = isCloseTimeoutEnabled;
            this.LockerId = lockerId;
            this.WithCloseButton = withCloseButton;
        }
    }
}
