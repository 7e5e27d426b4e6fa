/*
 * Immutable pairing of a password strength rating with a trait, both set at construction and
 * exposed through get-only properties.
 */
using EvriLix.UI.Enums;

namespace EvriLix.UI.Models;

public class PasswordStrengthResult
{
    public PasswordStrengthResult(PasswordStrength passwordStrength, PasswordTrait passwordTrait)
    {
        PasswordStrength = passwordStrength;
        PasswordTrait = passwordTrait;
    }

    public PasswordStrength PasswordStrength { get; }
    public PasswordTrait PasswordTrait { get; }
}
