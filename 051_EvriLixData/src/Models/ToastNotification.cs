/*
 * Carries a notification's text and a timeout flag, both filled by the constructor and still
 * publicly settable afterwards.
 */
namespace EvriLix.Data.Models {
    public class ToastNotification {
        
        public string NotificationText { get; set; }
        public bool IsTimeoutEnabled { get; set; }

        public ToastNotification(string notification, bool isTimeoutEnabled) {
            NotificationText = notification;
            IsTimeoutEnabled = isTimeoutEnabled;
        }
    }
    
}
