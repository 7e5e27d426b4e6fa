namespace EvriLix.Core.UserSession {
    using Contracts;
    using EvriLix.Data.Contracts;
    using EvriLix.Data.Enums;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Keeps track of the current user.
    /// </summary>
    public class CurrentUser : ICurrentUser, IListenUserChanged, IListenUserUpdated {
        private readonly IUserSettingsManager _userSettingsManager;

        /// <summary>
        /// Gets the current user.
        /// </summary>
        public User User { get; private set; }

        /// <summary>
        /// User has changed.
        /// </summary>
        public event EventHandler UserChanged;

        /// <summary>
        /// User has been updated.
        /// </summary>
        public event EventHandler UserUpdated;

        /// <summary>
        /// Gets the user's authentication status.
        /// </summary>
        public bool IsAuthenticated => User?.IsAuthenticated ?? false;

        /// <summary>
        /// Constructs a new instance of the <see cref="CurrentUser"/> class.
        /// </summary>
        /// <param name="userSettingsManager">An instance of <see cref="IUserSettingsManager"/> to manage user settings.</param>
        public CurrentUser(IUserSettingsManager userSettingsManager) {
            _userSettingsManager = userSettingsManager;
            // A placeholder user keeps User non-null before sign-in while IsAuthenticated reports
            // false.
            User = new User { IsAuthenticated = false };
        }

        public void OnUserChanged(User user) {
            SetUser(user);
        }

        /// <summary>
        /// Sets a new user.
        /// </summary>
        /// <param name="user">An instance of <see cref="User"/> containing the new information.</param>
        public Task SetUser(User user) {
            // Passing false unloads the previous user's settings without raising UserUpdated, so
            // listeners never observe the null User that exists between these two lines.
            Clear(false);
            User = user;
            // UserChanged fires before UserUpdated, and both see the new user already assigned.
            UserChanged?.Invoke(this, EventArgs.Empty);
            UserUpdated?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the plan that the user's subscription now has.
        /// </summary>
        public void SetUserPlan(UserPlan userPlan) {
            User.UserPlan = userPlan;
            UserUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void OnUserUpdated(User user) {
            // Replaces the user without unloading settings or raising UserChanged, so this is
            // meant for the same account's refreshed details.
            User = user;
            UserUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears user information and settings.
        /// </summary>
        /// <param name="isUnauthenticated">Defines if the user should be set as unathenticated after clearing. Defaults to <see langword="true"/>.</param>
        public void Clear(bool isUnauthenticated = true) {
            // After this, User stays null and IsAuthenticated falls back to false through the null
            // check.
            User = null;
            _userSettingsManager.UnloadUserSettings();
            // SetUser passes false here and raises UserUpdated itself once the new user is set.
            if (isUnauthenticated) {
                UserUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
