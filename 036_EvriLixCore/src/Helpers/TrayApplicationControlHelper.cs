/*
 * Starts the system tray application and checks whether a matching copy is running. OpenTrayApp
 * checks the tray executable's file signature against a fixed certificate, then launches it with
 * escaped arguments, and reports every failure as false. CheckOnTrayApp first probes the tray's
 * communication channel, then asks the tray for its version in a single IPC call and compares that
 * version with this assembly's.
 */
using Melranex.Common.Validation.FileSigning;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Logging;
using System;
using System.Linq;

namespace EvriLix.Core.Helpers
{
    public static class TrayApplicationControlHelper
    {
        public static bool OpenTrayApp(string[] arguments)
        {
            try
            {
                // The launch flag is always added last, and a null array yields just that flag.
                arguments = arguments == null ? new[] { "--launchMainApp" } : arguments.Append("--launchMainApp").ToArray();

                var path = ApplicationSettings.SysTrayAppPath;

                var requiredSignature = new CertificateInfo("6c8460c71705a019f5f78af957a57e55d564fb3a", "example publisher ltd.", "2.5.4.15");
                // An executable that fails the signature check is not started, and the method
                // returns false without logging.
                if (!FileSignatureValidationHelper.IsValid(path, requiredSignature)) return false;

                var processArguments = ArgumentHelper.GetConcatenatedEscapedArguments(arguments);
                ProcessStartHelper.StartProcess(path, processArguments, true);
                return true;
            }
            catch (System.Exception ex)
            {
                MelranexLoggerInitializer.GetInstance()?.Error("Unable to start tray app.", ex);
                return false;
            }
        }

        public static TrayAppStatus CheckOnTrayApp()
        {
            if (!CommunicationHelper.IsOtherAppActive("EvriLix-systray-communication-channel")) return TrayAppStatus.NotPresent;

            var trayAppVersion = GetAppVersion();
            // A failed or throwing version call gives null, which counts as too old. For example,
            // against assembly 1.3, tray 1.2 gives TrayVersionTooOld, 1.4 gives TrayVersionTooNew
            // and 1.3 gives Running.
            if (trayAppVersion == null || trayAppVersion < ApplicationSettings.AssemblyVersion)
            {
                return TrayAppStatus.TrayVersionTooOld;
            }

            if (trayAppVersion > ApplicationSettings.AssemblyVersion)
            {
                return TrayAppStatus.TrayVersionTooNew;
            }

            return TrayAppStatus.Running;
        }

        private static Version GetAppVersion()
        {
            try
            {
                Result<VersionResponse> callResult = SingleCallService.MakeCall<VersionResponse>(new ProxyMessage(SystrayMessageTypeEnum.GetVersion, null, true, true));
                if (callResult.Success) return callResult.Value.ResponseValue;
                return null;
            }
            catch (System.Exception ex)
            {
                MelranexLoggerInitializer.GetInstance().Error("Check version failed:", ex);

                return null;
            }
        }
    }
}
