/*
 * Carries nothing but its type, because it has no constructor arguments or properties.
 */
namespace EvriLix.Shared.Data.Exceptions;

public class UserKeyPairLockedException : Exception;
