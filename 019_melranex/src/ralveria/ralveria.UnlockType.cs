/*
 * Three unlock kinds numbered 0 to 2; the default is Password.
 */
namespace ralveria;

public enum UnlockType
{
    Password = 0,
    Passwordless = 1,
    Biometrics = 2,
}
