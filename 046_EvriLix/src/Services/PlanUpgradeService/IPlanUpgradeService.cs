/*
 * Opens the freemium upgrade page or a supplied storage upgrade address.
 */
namespace EvriLix.Services.PlanUpgradeService
{
    public interface IPlanUpgradeService
    {
        void OpenFreemiumUpgradePage();

        void OpenCloudStorageUpdatePage(string url);
    }
}
