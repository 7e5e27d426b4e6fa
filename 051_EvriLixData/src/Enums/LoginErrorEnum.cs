/*
 * Gives each login error code a localized description, which LocalizedDescription looks up by its
 * key in the Strings resources.
 */
using EvriLix.Data.Attributes;
using EvriLix.Data.Languages;

namespace EvriLix.Data.Enums {

    public enum LoginErrorEnum {
        [LocalizedDescription(nameof(Strings.OAuthAttemptNotFound), typeof(Strings))]
        FailedAttempt = 2045,

        [LocalizedDescription(nameof(Strings.CalvoTraAuthenticationError), typeof(Strings))]
        NAError = 2046,

        /// <summary>
        /// Values are explicit and out of declaration order; no member has 2044.
        /// </summary>
        [LocalizedDescription(nameof(Strings.OauthAttemptAlreadyProcessed), typeof(Strings))]
        AttemptProcessed = 2042,

        [LocalizedDescription(nameof(Strings.FailedToAuthUser), typeof(Strings))]
        Unknown = 2043
    }
}
