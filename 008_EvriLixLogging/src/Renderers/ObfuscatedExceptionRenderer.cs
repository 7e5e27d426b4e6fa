using System.Text;
using NLog.Common;
using NLog.LayoutRenderers;
using EvriLix.Logging.Helpers;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Logging.Renderers;

[LayoutRenderer("obfuscated-exception")]
internal class ObfuscatedExceptionRenderer : ExceptionLayoutRenderer
{
    /// <summary>
    /// Any failure is reported to NLog's internal log and the text already appended stays, so
    /// rendering never throws into the logging pipeline.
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
            InternalLogger.Warn(exception, $"Exception in {typeof(ExceptionLayoutRenderer).FullName}.{nameof(AppendToString)}(): {exception.GetType().FullName}.");
        }
    }
}
