namespace EvriLix.Authentication.Constants;

/// <summary>
/// Credential target names. All share the EvriLix/ prefix, so each name must stay distinct.
/// </summary>
internal static class WindowsCredentialsConstants
{
    public const string CREDENTIALS_ACCESS_TOKEN_NAME = "EvriLix/AccessToken";
    public const string CREDENTIALS_REFRESH_TOKEN_NAME = "EvriLix/RefreshToken";
    public const string CREDENTIALS_DEVICE_ID_NAME = "EvriLix/DeviceId";
    public const string DEVICE_SECRET_NAME = "EvriLix/DeviceSecret";
}
