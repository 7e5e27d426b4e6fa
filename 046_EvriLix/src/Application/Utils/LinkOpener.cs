using System.Diagnostics;
using EvriLix.Data.Defaults;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.UIControls.Helpers
{
    /// <summary>
    /// Opens each page of <see cref="ILinkOpener"/> at its address in <see cref="UrlConstants"/>,
    /// through the shell, so the default browser shows it.
    /// </summary>
    [AppScope(Scope.Singleton, asInterface: true)]
    public class LinkOpener : ILinkOpener
    {
        public void ShowFreemiumUpgradePage() => Open(UrlConstants.FREEMIUM_UPGRADE_URL);
        public void ShowPremiumUpgradePage() => Open(UrlConstants.PREMIUM_UPGRADE_URL);
        public void ShowBusinessUpgradePage() => Open(UrlConstants.BUSINESS_UPGRADE_URL);
        public void ShowTermsOfService() => Open(UrlConstants.TERMS_OF_SERVICE_URL);
        public void ShowShareViaLinkTermsOfService() => Open(UrlConstants.TERMS_OF_SERVICE_URL_SHARE_A_COPY_LINK);
        public void ShowHelpCenter() => Open(UrlConstants.HELP_CENTER_URL);
        public void ShowPrivacyPolicy() => Open(UrlConstants.PRIVACY_POLICY_URL);
        public void ShowShareViaLinkPrivacyPolicy() => Open(UrlConstants.PRIVACY_POLICY_SHARE_A_COPY_LINK);
        public void ShowDownloadApp() => Open(UrlConstants.APP_DOWNLOAD_URL);
        public void ShowWebCloud() => Open(UrlConstants.CLOUD_EVRILIX_URL);
        public void ShowAdminPanel() => Open(UrlConstants.ADMIN_PANEL_URL);
        public void ShowEvriLixPage() => Open(UrlConstants.APP_URL);
        public void ShowBusinessTermsOfService() => Open(UrlConstants.BUSINESS_TERMS_OF_SERVICE_URL);
        public void ShowBusinessPrivacyPolicy() => Open(UrlConstants.BUSINESS_PRIVACY_POLICY_URL);
        public void ShowEvriLixUpdateBlogPage() => Open(UrlConstants.APP_UPDATE_BLOG_URL);
        public void ShowShareLearnMore() => Open(UrlConstants.SHARE_LEARN_MORE);
        public void ShowLocalLockerMigrationInstructions() => Open(UrlConstants.LOCAL_LOCKER_MIGRATION_INSTRUCTIONS);

        private static void Open(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
