using System;
using System.Security;
using EvriLix.Core.Functional;
using EvriLix.Data.Languages;
using EvriLix.Shared.Core.Utility;

namespace EvriLix.Core.Helpers
{
    /// <summary>
    /// Checks the master password fields before any password bytes are produced; the failure
    /// carries the message the view shows.
    /// </summary>
    public static class PasswordValidationHelper
    {
        /// <summary>
        /// A null password (the field was never touched) counts as empty.
        /// </summary>
        public static Result IsPasswordEmpty(SecureString password)
        {
            return password == null || password.Length == 0
                ? Result.Fail(Strings.PasswordEmpty)
                : Result.Ok();
        }

        /// <summary>
        /// The password must not be empty and the confirmation must hold the same characters.
        /// </summary>
        public static Result IsPasswordValid(SecureString password, SecureString passwordConfirmation)
        {
            var isPasswordEmptyResult = IsPasswordEmpty(password);
            if (!isPasswordEmptyResult.Success)
            {
                return isPasswordEmptyResult;
            }

            return AreEqual(password, passwordConfirmation)
                ? Result.Ok()
                : Result.Fail(Strings.PasswordsDoNotMatch);
        }

        private static bool AreEqual(SecureString first, SecureString second)
        {
            if (second == null || first.Length != second.Length)
            {
                return false;
            }

            // Both copies are unmanaged and zeroed on dispose, so no plain string is made.
            using var firstCharacters = new UnmanagedSecureString(first);
            using var secondCharacters = new UnmanagedSecureString(second);
            return firstCharacters.Value.SequenceEqual(secondCharacters.Value);
        }
    }
}
