using System;
using EvriLix.Data.Client.Enums;

namespace EvriLix.Data.Client.Messages
{
    /// <summary>
    /// Plain toast notification; the sub-header is optional and defaults to null.
    /// </summary>
    public class BasicToastNotificationMessage
    {
        public string Text { get; }

        public string SubHeader { get; }

        public ToastNotificationResult Type { get; }

        public bool IsCloseTimeoutEnabled { get; }

        /// <summary>
        /// The type, the timeout and the sub-header may be left out: a success toast that closes by itself.
        /// </summary>
        public BasicToastNotificationMessage(string text, ToastNotificationResult type = ToastNotificationResult.Success, bool isCloseTimeoutEnabled = true, string subHeader = null)
        {
            this.Text = text;
            this.Type = type;
            this.IsCloseTimeoutEnabled = isCloseTimeoutEnabled;
            this.SubHeader = subHeader;
        }
    }
}
