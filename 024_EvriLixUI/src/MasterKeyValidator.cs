/*
 * Checks a proposed master password in a fixed order and returns the message of the first failed
 * check, or Success if none fails.
 */
using System.ComponentModel.DataAnnotations;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

internal class MasterKeyValidator : IMasterKeyValidator {
    private readonly ICurrentUserProvider _currentUserProvider;

    public MasterKeyValidator(ICurrentUserProvider currentUserProvider) {
        _currentUserProvider = currentUserProvider;
    }

    public async Task<ValidationResult> ValidateMasterPassword(
        UnmanagedSecureString secureString,
        PasswordStrengthResult passwordStrength
    ) {
        var user = _currentUserProvider.User;

        if (user == null) {
            // A missing user is an error rather than a validation message, since the email
            // comparison below needs it.
            throw new UserIsNotSetException();
        }

        if (secureString.Length == 0) {
            return new ValidationResult(Translations.RequiredFieldError);
        }

        // Only results rated Medium or weaker with the TooShort or DigitsOnly trait are rejected
        // here; any other trait falls through to the later checks.
        if (passwordStrength.PasswordStrength <= PasswordStrength.Medium) {
            switch (passwordStrength.PasswordTrait) {
                case PasswordTrait.TooShort:
                    // The message is formatted with 10 as the length it reports.
                    return new ValidationResult(
                        string.Format(
                            Translations.PasswordLengthLabel,
                            10
                        )
                    );
                case PasswordTrait.DigitsOnly:
                    return new ValidationResult(Translations.DigitsOnlyPasswordWarning);
            }
        }

        // The password is compared character by character with the email, so the match is exact
        // and case-sensitive.
        if (secureString.Value.SequenceEqual(user.Email)) {
            return new ValidationResult(Translations.PasswordMatchesEmailError);
        }

        // The first call loads the shared list, and later calls reuse it; Any stops at the first
        // equal entry.
        if ((await FrequentlyUsedPasswordsProvider.GetFrequentlyUsedPasswords())
            .Any(p => p.AsSpan().SequenceEqual(secureString))) {
            return new ValidationResult(Translations.CommonlyUsedPasswordError);
        }

        // ValidationResult.Success is declared nullable, hence the null-forgiving operator.
        return ValidationResult.Success!;
    }
}
