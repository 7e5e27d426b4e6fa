/*
 * Starts a downloaded update installer after checking its file signature, then asks the
 * application to close. Any exception along the way ends in a warning dialog and an error log
 * entry.
 */
using System;
using Melranex.Common.Validation.FileSigning;
using EvriLix.Application.Abstract;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Core.Helpers;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Data.Languages;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.GlobalMessengerService;
using EvriLix.SystemBase.Utils;
using EvriLix.Shell.Messages;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.UpdaterService
{
    [AppScope(Scope.Global, true)]
    public class UpdateInstallationService : IUpdateInstallationService
    {
        private readonly IMessageDialogService _messageDialogService;
        private readonly IGlobalMessengerService _globalMessengerService;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        
        public UpdateInstallationService(IMessageDialogService messageDialogService, IGlobalMessengerService globalMessengerService)
        {
            _messageDialogService = messageDialogService;
            _globalMessengerService = globalMessengerService;
        }

        public void VerifyAndStartUpdateWithShutdown(Melranex.Common.Classes.UpdateInfo updateInfo)
        {
            try
            {
                // A file that fails validation is dropped silently: no dialog, no log, no close
                // request.
                if (!VerifySignature(updateInfo.Path))
                {
                    return;
                }

                ProcessStartHelper.StartProcess(updateInfo.Path, "", true);
                // Posted only after the start call returns, so a failure to start keeps the
                // application running.
                _globalMessengerService.PostGlobalMessage(new ApplicationCloseRequestedMessage());
            }
            catch (Exception exception)
            {
                // Covers exceptions from validation, process start and posting alike.
                _messageDialogService.ShowWarningMessage(Strings.UnableToUpdateMessage, Strings.UnableToUpdateHeader);
                _logger.Error("Failed to update: ", exception);
            }
        }

        /// <summary>
        /// Public and static, so the check can run without an instance.
        /// </summary>
        public static bool VerifySignature(string path)
        {
            // Validation matches the file against fixed certificate values held in
            // CertificateInfo.
            var certificateInfo = new CertificateInfo("a4f97db7178d499cae99ae49eb24bdb3bf21977f", "EVVENIA S.A.", "2.5.4.15");
            return FileSignatureValidationHelper.IsValid(path, certificateInfo);
        }
    }
}
