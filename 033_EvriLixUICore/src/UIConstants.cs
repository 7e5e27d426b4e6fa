/*
 * Holds compile-time constants for the UI: addresses of web pages the app opens, the Windows
 * date-and-time settings URI, the default name and file-dialog settings for saving a recovery key
 * as PDF, and two numeric limits.
 */
namespace EvriLix.UI.Core;

public static class UIConstants
{
    public const string TERMS_OF_SERVICE_URL = "https://account.example/legal/terms-of-service/app/";
    public const string PRIVACY_POLICY_URL = "https://account.example/legal/privacy-policy/app/";
    public const string MFA_URL = "https://account.example/account-settings/account-security/?utm_source=app_windows&utm_medium=app&utm_campaign=app_windows_MFA_settings";
    public const string GET_HELP_URL = "https://support.example/hc/en-us/requests/new";
    public const string UPGRADE_STORAGE_URL = "https://product.example/plans/?utm_source=win&utm_medium=app&utm_campaign=app_need_more_cloud_storage&utm_id=free&pricing_variant=personal";
    public const string ACCOUNT_URL = "https://account.example/dashboard/?&owner_id=app";
    /// <summary>
    /// The ms-settings scheme opens the Windows Settings app at its date and time page.
    /// </summary>
    public const string WINDOWS_DATETIME_SETTINGS_URI = "ms-settings:dateandtime";
    public const string RECOVERY_KEY_PDF_DEFAULT_NAME = "EvriLix Recovery Key";
    /// <summary>
    /// Uses the file-dialog filter format: a description, a bar, then a file pattern.
    /// </summary>
    public const string RECOVERY_KEY_SAVE_DIALOG_FILTERS = "PDF File|*.pdf";
    public const string RECOVERY_KEY_SAVE_DIALOG_DEFAULT_EXT = ".pdf";
    public const int MINIMUM_CLOUD_KEY_LENGTH = 10;
    public const int JOB_ITEMS_UPDATE_INTERVAL_MS = 350;
}
