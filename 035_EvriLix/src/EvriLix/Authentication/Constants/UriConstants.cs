/*
 * Production and staging redirect URIs for three outcomes: login success, sign-up success and
 * failure. The two success URIs in each set carry the same query flag, and the failure URI has
 * none.
 */
namespace EvriLix.Authentication.Constants;

internal static class UriConstants
{
    /// <summary>
    /// Production set. Take all three URIs from one set so every redirect targets the same host.
    /// </summary>
    public const string CALVOTRA_LOGIN_REDIRECT_URI_PROD =
        "https://account.example/product/app/login/success/?redirect_upon_open=1";
    public const string CALVOTRA_SIGN_UP_REDIRECT_URI_PROD =
        "https://account.example/product/app/signup/success/?redirect_upon_open=1";
    public const string CALVOTRA_FAIL_REDIRECT_URI_PROD =
        "https://account.example/product/app/login/error";

    /// <summary>
    /// The staging set keeps the production paths and query, so only the host differs.
    /// </summary>
    public const string CALVOTRA_LOGIN_REDIRECT_URI_STAGING =
        "https://staging.example/product/app/login/success/?redirect_upon_open=1";
    public const string CALVOTRA_SIGN_UP_REDIRECT_URI_STAGING =
        "https://staging.example/product/app/signup/success/?redirect_upon_open=1";
    public const string CALVOTRA_FAIL_REDIRECT_URI_STAGING =
        "https://staging.example/product/app/login/error";
}
