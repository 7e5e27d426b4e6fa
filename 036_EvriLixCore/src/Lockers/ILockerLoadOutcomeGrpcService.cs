/*
 * Declares synchronous callbacks for a failed or a successful locker load.
 */
namespace EvriLix.Core.Lockers
{
    public interface ILockerLoadOutcomeGrpcService
    {
        void HandleLockerLoadFailed();

        void HandleLockerLoadSucceeded();
    }
}
