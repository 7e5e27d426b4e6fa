/*
 * Kinds of Moose generic event: key generation, login, logout, master password creation and
 * recovery, unlock, registration, locker creation, and sharing with existing or new users.
 */
namespace EvriLix.Core.Analytics.Moose.Enums
{
    public enum MooseGenericEventType
    {
        CloudKeysGeneration,
        Login,
        Logout,
        MasterPasswordCreation,
        MasterPasswordRecovery,
        Unlock,
        Registration,
        CreateLocker,
        ShareLockerWithExistingUser,
        ShareLockerWithNewUser,
    }
}
