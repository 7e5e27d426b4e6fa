using System;
using Bugsnag.Payload;
using EvriLix.Logging.Bugsnag.Contracts;
using EvriLix.Logging.Helpers;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Logging.Bugsnag.Middleware;

class ObfuscationProcessor : IBugsnagReportProcessor
{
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
        // Each Bugsnag exception is rebuilt from the modified original exception, so the payload
        // picks up the new message.
        report.Event.Exceptions = report.Event.Exceptions.SelectToArray(ex => new global::Bugsnag.Payload.Exception(ObfuscateException(ex)));
    }

    // Bugsnag doesn't provide a way to update the message of the exception, so we need to modify the original exception's private field _message
    private static System.Exception ObfuscateException(global::Bugsnag.Payload.Exception ex)
    {
        // This is the same object the app threw, so the change also shows anywhere else that still
        // holds the exception.
        System.Exception originalException = ex.OriginalException; // Get the original exception from Bugsnag.Payload.Exception

        // Modify the original exception's message
        if (FilePathsObfuscator.ContainsFilePath(originalException.Message))
        {
            // Sets the field through reflection and only when a path is found, which leaves
            // messages without paths untouched.
            ReflectionHelper.SetPrivateFieldValue(originalException, EXCEPTION_MESSAGE_FIELD_NAME, FilePathsObfuscator.ObfuscateFilePaths(originalException.Message));
        }

        ExceptionObfuscator.ObfuscateException(originalException);

        return originalException;
    }
}
