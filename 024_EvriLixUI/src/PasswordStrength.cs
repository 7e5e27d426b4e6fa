/*
 * Strength scale from Undefined up to VeryStrong; the set-up view model resets its shown rating to
 * Undefined.
 */
namespace EvriLix.UI;

public enum PasswordStrength
{
    Undefined,
    VeryWeak,
    Weak,
    Medium,
    Strong,
    VeryStrong
}
