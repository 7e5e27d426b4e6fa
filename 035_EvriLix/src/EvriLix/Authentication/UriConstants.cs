/*
 * Holds the redirect targets for production and staging. Each environment has one target for a
 * successful login, one for a successful sign-up and one for failure. The two success targets
 * carry the same query flag; the failure targets carry none.
 */
namespace EvriLix.Authentication;

internal static class UriConstants
{
    public const string CALVOTRA_LOGIN_REDIRECT_URI_PROD = "https://account.example/product/app/login/success/?redirect_upon_open=1";
    public const string CALVOTRA_SIGN_UP_REDIRECT_URI_PROD = "https://account.example/product/app/signup/success/?redirect_upon_open=1";
    public const string CALVOTRA_FAIL_REDIRECT_URI_PROD = "https://account.example/product/app/login/error";

    public const string CALVOTRA_LOGIN_REDIRECT_URI_STAGING = "https://staging.example/product/app/login/success/?redirect_upon_open=1";
    public const string CALVOTRA_SIGN_UP_REDIRECT_URI_STAGING = "https://staging.example/product/app/signup/success/?redirect_upon_open=1";
    public const string CALVOTRA_FAIL_REDIRECT_URI_STAGING = "https://staging.example/product/app/login/error";
}
