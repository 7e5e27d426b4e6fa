namespace EvriLix.UserAccess.Messages
{
    /// <summary>
    /// Message which makes the AccessListViewModel
    /// activate again and reload its shared users list.
    /// </summary>
    public class LoadSharedUsersMessage
    {
        /// <summary>
        /// Carries no data. Receiving the message alone triggers the reload.
        /// </summary>
        public LoadSharedUsersMessage()
        {
        }
    }
}
