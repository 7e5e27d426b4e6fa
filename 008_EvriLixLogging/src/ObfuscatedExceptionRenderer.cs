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
        catch (Exception ex2)
        {
            // Failures are only reported to NLog's internal logger, so whatever was appended
            // before the throw stays in the output.
            InternalLogger.Warn(ex2, $"Exception in {typeof(ExceptionLayoutRenderer).FullName}.AppendToString(): {ex2.GetType().FullName}.");
        }
    }
}
