namespace EvriLix.Services.PlanUpgradeService
{
    /// <summary>
    /// Opens plan upgrade pages; the cloud storage page takes its URL from the caller.
    /// </summary>
    public interface IPlanUpgradeService
    {
        void OpenFreemiumUpgradePage();
        void OpenCloudStorageUpdatePage(string url);
    }
}
