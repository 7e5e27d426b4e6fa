/*
 * Starts the main application with forwarded arguments, but only if its executable passes the
 * fixed-certificate signature check. It returns false when the check fails or when any step
 * throws, and in the second case it logs the exception.
 */
namespace EvriLix.SysTray.Utils
{
    using System;
    using Core.Functional;
    using Core.Functional.Helpers;
    using Core.Helpers;
    using Logging;
    using Logging.Interfaces;

    public static class MainApplicationControlHelper
    {
        public static bool OpenMainApp(string[] arguments)
        {
            try
            {
                var mainAppPath = ApplicationSettings.MainAppPath;

                if (!AssemblySignatureValidator.VerifySignature(mainAppPath))
                {
                    return false;
                }

                // Arguments are escaped and joined into one command-line string before the process
                // starts.
                var concatenatedEscapedArguments = ArgumentHelper.GetConcatenatedEscapedArguments(arguments);
                ProcessStartHelper.StartProcess(mainAppPath, concatenatedEscapedArguments, true);

                return true;
            }
            catch (Exception ex)
            {
                ((IMelranexLogger)MelranexLoggerInitializer.GetInstance())?.Error("Unable to start main app.", ex);
                return false;
            }
        }
    }
}
