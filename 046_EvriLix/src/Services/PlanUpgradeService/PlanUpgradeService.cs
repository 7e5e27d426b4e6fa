/*
 * Opens upgrade pages by handing an address to Process.Start. OpenFreemiumUpgradePage uses a fixed
 * address carrying campaign query parameters, while OpenCloudStorageUpdatePage uses whatever
 * address the caller passes. Both catch every exception, log it through the localized
 * could-not-navigate message and show its text in a warning dialog, so callers never receive a
 * failure from either method.
 */
namespace EvriLix.Services.PlanUpgradeService
{
    using System;
    using System.Diagnostics;

    using EvriLix.Application.Abstract;
    using EvriLix.Data.Client.Contracts.Windows;
    using EvriLix.Data.Languages;
    using EvriLix.Logging;
    using EvriLix.Logging.Interfaces;
    using EvriLix.SystemBase.Utils;

    [AppScope(Scope.Singleton, asInterface: true)]
    public class PlanUpgradeService : IPlanUpgradeService
    {
        private readonly IMessageDialogService _messageDialogService;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public PlanUpgradeService(IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
        }

        public void OpenFreemiumUpgradePage()
        {
            try
            {
                Process.Start("https://vault-vendor.example/upgrade/?utm_campaign=go_cloud_premium&utm_medium=app&utm_source=win");
            }
            catch (Exception e)
            {
                _logger.Error(string.Format(Strings.CouldNotNavigateToLink, e));
                _messageDialogService.ShowWarningMessage(e.Message, Strings.EvriLixTitle);
            }
        }

        public void OpenCloudStorageUpdatePage(string url)
        {
            try
            {
                // No check is made on url here; whatever Process.Start rejects ends in the catch
                // below.
                Process.Start(url);
            }
            catch (Exception e)
            {
                _logger.Error(string.Format(Strings.CouldNotNavigateToLink, e));
                _messageDialogService.ShowWarningMessage(e.Message, Strings.EvriLixTitle);
            }
        }
    }
}
