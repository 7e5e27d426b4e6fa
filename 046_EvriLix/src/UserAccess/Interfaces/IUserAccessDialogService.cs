/*
 * Declares one dialog action, which notifies the user that a file is read-only.
 */
namespace EvriLix.UserAccess.Interfaces
{
    public interface IUserAccessDialogService
    {
        void ShowFileReadOnlyNotification();
    }
}
