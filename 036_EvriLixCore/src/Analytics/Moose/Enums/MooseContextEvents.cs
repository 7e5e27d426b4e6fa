/*
 * Enums naming analytics event kinds: one for opening content, and four for locker creation
 * outcomes and locker sharing.
 */
namespace EvriLix.Core.Analytics.Moose.Enums
{
    #region Content Events

    public enum MooseContentEventType
    {
        OpenFile
    }

    #endregion

    #region Locker Events

    public enum MooseLockerEventType
    {
        CreateLockerSuccess,
        CreateLockerFailure,
        ShareLockerWithExistingUser,
        ShareLockerWithNewUser
    }

    #endregion
}
