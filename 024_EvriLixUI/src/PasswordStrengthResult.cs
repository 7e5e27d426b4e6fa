/*
 * Immutable pair of strength level and trait that the master key validator uses to choose
 * rejection messages.
 */
namespace EvriLix.UI;

public class PasswordStrengthResult {
    public PasswordStrengthResult(PasswordStrength passwordStrength, PasswordTrait passwordTrait) {
        PasswordStrength = passwordStrength;
        PasswordTrait = passwordTrait;
    }

    public PasswordStrength PasswordStrength { get; }

    public PasswordTrait PasswordTrait { get; }
}
