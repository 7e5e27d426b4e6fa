/*
 * Abstracts opening external pages, so callers need not know the targets or how they are opened.
 * These cover upgrade offers for each plan tier, terms and privacy documents, help, downloads, and
 * web portals.
 */
namespace EvriLix.UIControls.Interfaces
{
    public interface ILinkOpener
    {
        void ShowFreemiumUpgradePage();
        void ShowPremiumUpgradePage();
        void ShowBusinessUpgradePage();
        void ShowTermsOfService();
        void ShowShareViaLinkTermsOfService();
        void ShowHelpCenter();
        void ShowPrivacyPolicy();
        void ShowShareViaLinkPrivacyPolicy();
        void ShowDownloadApp();
        void ShowWebCloud();
        void ShowAdminPanel();
        void ShowEvriLixPage();
        void ShowBusinessTermsOfService();
        void ShowBusinessPrivacyPolicy();
        void ShowEvriLixUpdateBlogPage();
        void ShowShareLearnMore();
        void ShowLocalLockerMigrationInstructions();
    }
}
