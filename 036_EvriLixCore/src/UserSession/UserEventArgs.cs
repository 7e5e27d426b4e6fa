namespace EvriLix.Core.UserSession {
    using System;

    /// <summary>
    /// The user that an authentication event is about.
    /// </summary>
    public class UserEventArgs : EventArgs {
        public UserEventArgs(User user) {
            User = user;
        }

        public User User { get; }
    }
}
