/*
 * Names the Windows credential entries for the access token, refresh token, device id and device
 * secret, all under one common prefix.
 */
namespace EvriLix.Authentication;

internal static class WindowsCredentialsConstants
{
    public const string CREDENTIALS_ACCESS_TOKEN_NAME = "EvriLix/AccessToken";
    public const string CREDENTIALS_REFRESH_TOKEN_NAME = "EvriLix/RefreshToken";
    public const string CREDENTIALS_DEVICE_ID_NAME = "EvriLix/DeviceId";
    public const string DEVICE_SECRET_NAME = "EvriLix/DeviceSecret";
}
