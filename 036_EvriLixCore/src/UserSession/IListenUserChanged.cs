namespace EvriLix.Core.UserSession
{
    /// <summary>
    /// Told by <see cref="UserChangedEventsSink"/> when another user signs in or the user signs out.
    /// </summary>
    public interface IListenUserChanged
    {
        void OnUserChanged(User user);
    }
}
