/*
 * Read-only message holding one flag, RestartDeferred, which UpdateMessagingService sets when a
 * restart is declined.
 */
namespace EvriLix.Services.UpdaterService
{
    public class UpdateInstalledMessage
    {
        public bool RestartDeferred { get; }

        public UpdateInstalledMessage(bool restartDeferred)
        {
            RestartDeferred = restartDeferred;
        }
    }
}
