namespace EvriLix.Core.UserSession
{
    /// <summary>
    /// Told by <see cref="UserChangedEventsSink"/> when the same user's details change.
    /// </summary>
    public interface IListenUserUpdated
    {
        void OnUserUpdated(User user);
    }
}
