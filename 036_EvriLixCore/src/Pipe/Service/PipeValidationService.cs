/*
 * Checks whether any named pipe matching a pattern is served by a process whose executable carries
 * the expected signature. For each matching pipe it looks up the server process id, reads that
 * process's main module path and passes the path to the signature check. The first pipe that
 * passes returns true, and if none pass the result is false.
 */
using Melranex.Common.Validation.FileSigning;
using Melranex.Communication.Ipc.Core.Utils;
using EvriLix.Core.Helpers;
using EvriLix.Core.Pipe.Interface;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using System;
using System.Diagnostics;

namespace EvriLix.Core.Pipe.Service
{
    [AppScope(Scope.Singleton)]
    public class PipeValidationService : IPipeValidationService
    {
        private readonly IMelranexLogger _logger;

        public PipeValidationService(IMelranexLogger logger)
        {
            _logger = logger;
        }

        //This approach verifies if peer of new named pipe connection is submitted by EvriLix
        public bool IsServerPipeValid(string pipePattern)
        {
            foreach (string pipe in PipeTools.GetPipes(pipePattern))
            {
                int processId = PipeTools.GetNamedPipeServerProcessId(".", pipe);

                // A zero process id is skipped without any check.
                if (processId != default)
                {
                    var process = Process.GetProcessById(processId);
                    string clientProcessPath = null;
                    try
                    {
                        clientProcessPath = process.MainModule?.FileName;
                    }
                    catch (System.Exception)
                    {
                        // Reading MainModule can throw, for example when access to the process is
                        // denied. Such pipes are skipped rather than ending the search.
                        continue;
                    }

                    if (VerifyNewClientConnection(processId, clientProcessPath))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private bool VerifyNewClientConnection(int pid, string clientProcess)
        {
            try
            {
                var requiredPublisher = new CertificateInfo("6c8460c71705a019f5f78af957a57e55d564fb3a", "example publisher ltd.", "2.5.4.15");

                // Any exception from the signature check is logged and counted as not valid.
                return FileSignatureValidationHelper.IsValid(clientProcess, requiredPublisher);
            }
            catch (System.Exception ex)
            {
                _logger.Error("Failed verifying pipe process", ex);
                return false;
            }
        }
    }
}
