using System.Text;
using NLog;
using NLog.LayoutRenderers;
using EvriLix.Shared.Core.Services;

namespace EvriLix.Logging.Renderers;

[LayoutRenderer("obfuscated-message")]
internal class ObfuscatedMessageRenderer : MessageLayoutRenderer
{
    protected override void Append(StringBuilder builder, LogEventInfo logEvent)
    {
        if (logEvent.LoggerName.StartsWith("EvriLix"))
        {
            base.Append(builder, logEvent);
            return;
        }

        var messageWithObfuscatedPath = FilePathsObfuscator.ObfuscateFilePaths(logEvent.FormattedMessage);

        builder.Append(messageWithObfuscatedPath);
    }
}
