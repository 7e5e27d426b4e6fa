/*
 * Declares parameterless actions that each show one page: three upgrade pages, standard and
 * business terms and privacy pages, help centre, download, web cloud, admin panel and app page.
 */
namespace EvriLix.Application.Interfaces
{
    public interface ILinkOpener
    {
        void ShowFreemiumUpgradePage();

        void ShowPremiumUpgradePage();

        void ShowBusinessUpgradePage();

        void ShowTermsOfService();

        void ShowHelpCenter();

        void ShowPrivacyPolicy();

        void ShowDownloadApp();

        void ShowWebCloud();

        void ShowAdminPanel();

        void ShowAppPage();

        void ShowBusinessTermsOfService();

        void ShowBusinessPrivacyPolicy();
    }
}
