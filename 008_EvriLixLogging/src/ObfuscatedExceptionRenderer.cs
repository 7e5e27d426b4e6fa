using System;
using System.Text;
using NLog;
using NLog.Common;
using NLog.LayoutRenderers;
using EvriLix;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Logging;

[LayoutRenderer("obfuscated-exception")]
internal class ObfuscatedExceptionRenderer : ExceptionLayoutRenderer
{
    /// <summary>
    /// A newline goes first so the exception text begins on its own line under the message.
    /// </summary>
    protected override void AppendToString(StringBuilder sb, Exception ex)
    {
        try
        {
            sb.AppendLine();
            ExceptionObfuscator.ObfuscateException(ex);

            sb.Append(FilePathsObfuscator.ObfuscateFilePaths(ex.ToString()));
        }
        catch (Exception exception)
        {
            // Failures are only reported to NLog's internal logger, so whatever was appended
            // before the throw stays in the output.
            InternalLogger.Warn(exception, $"Exception in {typeof(ExceptionLayoutRenderer).FullName}.AppendToString(): {exception.GetType().FullName}.");
        }
    }
}
