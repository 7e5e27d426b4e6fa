using System;
using Caliburn.Micro;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Application.Logging
{
    /// <summary>
    /// Caliburn.Micro's log (the actions and bindings it runs) written to the app's logger: its
    /// information as debug lines, its warnings and errors as such.
    /// </summary>
    public class UiActionsLogger : ILog
    {
        private readonly IMelranexLogger _logger;

        public UiActionsLogger(IMelranexLogger logger)
        {
            _logger = logger;
        }

        public void Info(string format, params object[] args)
        {
            _logger?.Debug(string.Format(format, args));
        }

        public void Warn(string format, params object[] args)
        {
            _logger?.Warning(string.Format(format, args));
        }

        public void Error(Exception exception)
        {
            _logger?.Error(exception.Message, exception);
        }
    }
}
