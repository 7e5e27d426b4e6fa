/*
 * Password strength levels from weakest to strongest, with Undefined as the default.
 */
namespace EvriLix.UI.Enums;

public enum PasswordStrength
{
    Undefined,
    VeryWeak,
    Weak,
    Medium,
    Strong,
    VeryStrong
}
