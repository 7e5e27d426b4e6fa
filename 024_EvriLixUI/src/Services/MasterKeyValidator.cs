/*
 * Checks a proposed master password for the current user and returns the first rule it breaks as a
 * translated ValidationResult, or success. The checks run in this order: empty, weak and either
 * too short or digits-only, equal to the user's email, then present in the common-password list.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;
using EvriLix.UI.Contracts;
using EvriLix.UI.Enums;
using EvriLix.UI.Models;

namespace EvriLix.UI.Services;

#nullable enable

internal class MasterKeyValidator : IMasterKeyValidator
{
    private readonly ICurrentUserProvider _currentUserProvider;
    public MasterKeyValidator(ICurrentUserProvider currentUserProvider)
    {
        _currentUserProvider = currentUserProvider;
    }

    public async Task<ValidationResult> ValidateMasterPassword(UnmanagedSecureString secureString, PasswordStrengthResult passwordStrength)
    {
        // A missing user is thrown as an error rather than reported as a validation message.
        if (_currentUserProvider.User == null)
        {
            throw new UserIsNotSetException();
        }

        if (secureString.Length == 0)
        {
            return new ValidationResult(Translations.RequiredFieldError);
        }

        // Weak passwords with any other trait fall through to the later checks.
        if (passwordStrength.PasswordStrength <= PasswordStrength.Weak)
        {
            switch (passwordStrength.PasswordTrait)
            {
                case PasswordTrait.TooShort:
                    return new ValidationResult(string.Format(Translations.PasswordLengthLabel, 10));

                case PasswordTrait.DigitsOnly:
                    return new ValidationResult(Translations.DigitsOnlyPasswordWarning);
            }
        }

        // This is an exact, case-sensitive, character-by-character comparison with the email.
        if (secureString.Value.SequenceEqual(_currentUserProvider.User.Email.AsSpan()))
        {
            return new ValidationResult(Translations.PasswordMatchesEmailError);
        }

        string[] frequentlyUsedPasswords = await FrequentlyUsedPasswordsProvider.GetFrequentlyUsedPasswords();
        // If the list failed to load it is empty, so this check passes.
        if (frequentlyUsedPasswords.Any(p => p.AsSpan().SequenceEqual(secureString)))
        {
            return new ValidationResult(Translations.CommonlyUsedPasswordError);
        }

        // ValidationResult.Success is null; the ! only silences the nullable warning.
        return ValidationResult.Success!;
    }
}
