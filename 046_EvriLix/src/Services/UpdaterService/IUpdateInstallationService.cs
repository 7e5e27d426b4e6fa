using Melranex.Common.Classes;

namespace EvriLix.Services.UpdaterService
{
    /// <summary>
    /// Checks a downloaded update and starts its installer, closing the app.
    /// </summary>
    public interface IUpdateInstallationService
    {
        void VerifyAndStartUpdateWithShutdown(UpdateInfo updateInfo);
    }
}
