// ReSharper disable CommentTypo

namespace EvriLix.Analytics.Interfaces
{
    /// <summary>
    /// Each member reports the success or failure of one locker-sharing action: accept, decline,
    /// leave, owner remove or create. None takes arguments or returns a result.
    /// </summary>
    public interface ILockerShareEventsService
    {
        void LockerShareAcceptFail();
        void LockerShareAcceptSuccess();
        void LockerShareDeclineFail();
        void LockerShareDeclineSuccess();
        void LockerShareLeaveLockerFail();
        void LockerShareLeaveLockerSuccess();
        void LockerShareOwnerRemoveFail();
        void LockerShareOwnerRemoveSuccess();
        void LockerShareCreateFail();
        void LockerShareCreateSuccess();
    }
}
