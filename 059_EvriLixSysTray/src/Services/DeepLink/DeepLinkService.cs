/*
 * Turns a single command-line argument holding an OAuth callback URI into login arguments.
 * ParseAndValidateDeepLinkArgs parses the URI's query and has ValidateDeepLink check it. Only then
 * does it build DeepLinkArguments from the same query, using ParseLoginType. The one piece of
 * state, _oldExchangeToken, is written after each successful validation and read by the next one,
 * so the same exchange token is not accepted twice in a row.
 */
using System;
using System.Collections.Generic;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using Melranex.Authentication.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.DeepLink {
    [AppScope(lifetimeScope: true, appUsing: AppUsing.SysTray)]
    public class DeepLinkService : IDeepLinkService {
        private const string OAUTH_STATUS_NAME = "status";
        private const string OAUTH_ERROR_CODE_NAME = "code";
        private const string OAUTH_STATUS_SUCCESS = "done";
        private const string OAUTH_STATUS_ERROR = "error";
        private const string OAUTH_EXCHANGE_TOKEN_NAME = "exchange_token";
        private const string OAUTH_SIGNUP_ACTION = "signup";
        private const string OAUTH_ACTION_NAME = "action";

        /// <summary>
        /// Exchange token of the last accepted link; null until the first success.
        /// </summary>
        private string _oldExchangeToken;

        public Result<DeepLinkArguments> ParseAndValidateDeepLinkArgs(string[] args) {
            // Anything other than exactly one argument, including none, fails with an empty
            // message.
            if (args.Length != 1) {
                return Result.Fail<DeepLinkArguments>(string.Empty);
            }

            // A malformed URI fails with an empty message.
            if (!Uri.TryCreate(args[0], UriKind.Absolute, out var uri)) {
                return Result.Fail<DeepLinkArguments>(string.Empty);
            }

            var query = uri.ParseQuery();
            var validationResult = ValidateDeepLink(query);
            if (!validationResult.Success) {
                return Result.Fail<DeepLinkArguments>(validationResult.Error);
            }

            // Stored only after validation passed, so a rejected link never changes which token
            // counts as already used.
            _oldExchangeToken = query[OAUTH_EXCHANGE_TOKEN_NAME];
            return Result.Ok(new DeepLinkArguments {
                LoginType = ParseLoginType(query),
                ExchangeToken = query[OAUTH_EXCHANGE_TOKEN_NAME]
            });
        }

        private static LoginType ParseLoginType(Dictionary<string, string> query) {
            // The comparison is exact and case-sensitive: action=signup gives SignUp, while
            // action=SignUp or a missing action gives SignIn.
            var isSignUpFlow = query.ContainsKey(OAUTH_ACTION_NAME) && query[OAUTH_ACTION_NAME] == OAUTH_SIGNUP_ACTION;

            return isSignUpFlow ? LoginType.SignUp : LoginType.SignIn;
        }

        private Result ValidateDeepLink(Dictionary<string, string> query) {
            if (query is null || query.Keys.Count == 0) {
                return Result.Fail(string.Empty);
            }

            // An error status is checked first, so it wins even when an exchange token is also
            // present.
            if (query.ContainsKey(OAUTH_STATUS_NAME) && query[OAUTH_STATUS_NAME] == OAUTH_STATUS_ERROR) {
                var errorEnum = LoginErrorEnum.Unknown;
                // Example: status=error&code=abc fails int.TryParse and keeps Unknown, while any
                // integer is cast to the enum as it stands.
                if (query.TryGetValue(OAUTH_ERROR_CODE_NAME, out var errorCode) && int.TryParse(errorCode, out var errorEnumCode)) {
                    errorEnum = (LoginErrorEnum)errorEnumCode;
                }

                var errorMessage = errorEnum.ToDescription();
                // A blank description falls back to the Unknown description instead.
                if (string.IsNullOrWhiteSpace(errorMessage)) {
                    errorMessage = LoginErrorEnum.Unknown.ToDescription();
                }

                return Result.Fail(errorMessage);
            }

            if (!query.ContainsKey(OAUTH_STATUS_NAME) ||
                query[OAUTH_STATUS_NAME] != OAUTH_STATUS_SUCCESS ||
                !query.ContainsKey(OAUTH_EXCHANGE_TOKEN_NAME)) {
                return Result.Fail(string.Empty);
            }

            // A link carrying the same token as the last accepted one, such as the same callback
            // opened twice, is refused with an empty message.
            if (string.Equals(_oldExchangeToken, query[OAUTH_EXCHANGE_TOKEN_NAME])) {
                return Result.Fail(string.Empty);
            }

            return Result.Ok();
        }
    }
}
