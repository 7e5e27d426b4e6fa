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
        /// The sub-header comes last so callers may leave it out.
        /// </summary>
        public BasicToastNotificationMessage(string text, ToastNotificationResult type, bool isCloseTimeoutEnabled, string subHeader = null)
        {
            this.Text = text;
            this.Type = type;
            this.IsCloseTimeoutEnabled = isCloseTimeoutEnabled;
            this.SubHeader = subHeader;
        }
    }
}
