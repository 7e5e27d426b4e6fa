/*
 * Fixed web addresses the app opens or calls: product, terms and privacy pages, upgrade pages per
 * account tier, support and help pages, the update feed, the feature config location, crash-report
 * endpoints, and a list of download hosts.
 */
namespace EvriLix.Data.Defaults
{
    public static class UrlConstants
    {
        public const string CLOUD_EVRILIX_URL = "https://cloud.securevault.example/";
        public const string TERMS_OF_SERVICE_URL = "https://securevault.example/terms-of-service";
        public const string TERMS_OF_SERVICE_URL_SHARE_A_COPY_LINK = "https://my.accountportal.example/legal/terms-of-service/evrilix";
        public const string PRIVACY_POLICY_SHARE_A_COPY_LINK = "https://my.accountportal.example/legal/privacy-policy/evrilix";
        public const string PRIVACY_POLICY_URL = "https://securevault.example/privacy-policy";
        public const string APP_URL = "https://securevault.example/";

        /// <summary>
        /// The premium and free upgrade links differ only in the value of their last tracking
        /// parameter. The business link points to a help article instead.
        /// </summary>
        public const string PREMIUM_UPGRADE_URL = "https://securevault.example/plans/?utm_source=win&utm_medium=app&utm_campaign=evrilix_need_more_cloud_storage&utm_id=premium";

        public const string FREEMIUM_UPGRADE_URL = "https://securevault.example/plans/?utm_source=win&utm_medium=app&utm_campaign=evrilix_need_more_cloud_storage&utm_id=free";
        public const string BUSINESS_UPGRADE_URL = "https://support.securevault.example/hc/en-us/articles/4419791409297-Storage-for-organization-users?utm_source=win&utm_medium=app&utm_campaign=evrilix_need_more_cloud_storage&utm_id=business";
        public const string HELP_CENTER_URL = "https://support.securevault.example/";
        /// <summary>
        /// Composite format string: string.Format puts the description at {0}, inside the query
        /// string.
        /// </summary>
        public const string SUPPORT_URL_WITH_DESCRIPTION =
            "https://support.securevault.example/hc/en-us/requests/new?nl_description={0}&utm_medium=app&utm_source=win";
        /// <summary>
        /// The same request page with no description parameter.
        /// </summary>
        public const string SUPPORT_URL =
            "https://support.securevault.example/hc/en-us/requests/new?&utm_medium=app&utm_source=win";
        public const string UPDATE_URL = "https://downloads.appcdn.example/apps/windows/meta/EvriLix/latest/update.xml";
        public const string ADMIN_PANEL_URL = "https://cloud.securevault.example/admin";
        public const string APP_DOWNLOAD_URL = "https://securevault.example/download/windows/";
        /// <summary>
        /// Composite format string: string.Format puts its argument at {0}, completing the path
        /// under the feature config folder.
        /// </summary>
        public const string FEATURE_CONFIG_URL = "https://downloads.appcdn.example/apps/windows/EvriLix/FeatureConfigs/{0}";
        public const string BUSINESS_TERMS_OF_SERVICE_URL = "https://securevault.example/business/tos/";
        public const string SHARE_LEARN_MORE = "https://support.securevault.example/hc/en-us/articles/8834256819217";
        public const string BUSINESS_PRIVACY_POLICY_URL = "https://my.accountportal.example/legal/privacy-policy/";
        public const string APP_UPDATE_BLOG_URL = "https://securevault.example/blog/evrilix-windows-update-notes/";
        /// <summary>
        /// Endpoints for crash-report notifications and for sessions.
        /// </summary>
        public const string BUGSNAG_ENDPOINT_URL = "https://bugs-notify.telemetry.example/";
        public const string BUGSNAG_SESSION_URL = "https://bugs-sessions.telemetry.example/";
        public const string LOCAL_LOCKER_MIGRATION_INSTRUCTIONS = "https://support.securevault.example/hc/en-us/articles/22725130202001";

        /// <summary>
        /// Declared static readonly, since a C# array cannot be const. The entries are bare hosts
        /// with no path or trailing slash, and the first is the host used by UPDATE_URL and
        /// FEATURE_CONFIG_URL.
        /// </summary>
        public static readonly string[] ResiliencyUrls = new string[]
        {
            "https://downloads.appcdn.example",
            "https://downloads.mirror-one.example",
            "https://downloads.mirror-two.example",
            "https://downloads.mirror-three.example",
            "https://downloads.mirror-four.example"
        };
    }
}
