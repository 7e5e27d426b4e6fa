using System;
using Bugsnag.Payload;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Services;
using EvriLix.Shared.Core.Helpers;

namespace EvriLix.Logging;

class ObfuscationProcessor : IBugsnagReportProcessor
{
    /// <summary>
    /// The private backing field of System.Exception's message, written through reflection because
    /// Message has no setter.
    /// </summary>
    private const string EXCEPTION_MESSAGE_FIELD_NAME = "_message";

    private readonly IRuntimeInformation _runtimeInformation;

    public ObfuscationProcessor(IRuntimeInformation runtimeInformation)
    {
        _runtimeInformation = runtimeInformation;
    }

    public bool ShouldProcess()
    {
        return _runtimeInformation.IsObfuscated();
    }

    public void UpdateReport(Report report)
    {
        ObfuscateErrorMessages(report);
    }

    private static void ObfuscateErrorMessages(Report report)
    {
        // Each payload exception is rebuilt from its mutated OriginalException, so the payload
        // reflects the rewritten message.
        report.Event.Exceptions = report.Event.Exceptions.SelectToArray(ex => new Bugsnag.Payload.Exception(ObfuscateException(ex)));
    }

    private static System.Exception ObfuscateException(Bugsnag.Payload.Exception ex)
    {
        System.Exception originalException = ex.OriginalException;

        // The reflective write happens only when a path is detected; messages without a path keep
        // their original field value.
        if (FilePathsObfuscator.ContainsFilePath(originalException.Message))
        {
            originalException.SetPrivateFieldValue(EXCEPTION_MESSAGE_FIELD_NAME, originalException.Message.ObfuscateFilePaths());
        }

        ExceptionObfuscator.ObfuscateException(originalException);

        return originalException;
    }
}
