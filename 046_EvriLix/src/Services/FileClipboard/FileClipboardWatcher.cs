/*
 * Empties the file clipboard when told to clear it or when logout begins, then announces the
 * change on the UI thread. Both message handlers share ClearClipboard. The returned task completes
 * once the announcement has been published, so a caller awaiting a handler knows subscribers have
 * been notified.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.Clipboard;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Interfaces;

namespace EvriLix.Services.FileClipboard
{
    public class FileClipboardWatcher : IHandle<ClearClipboardMessage>, IHandle<LogoutBeginMessage>
    {
        private readonly IFileClipboardService _fileClipboardService;
        private readonly IEventAggregator _eventAggregator;

        public FileClipboardWatcher(IFileClipboardService fileClipboardService, IEventAggregator eventAggregator)
        {
            _fileClipboardService = fileClipboardService;
            _eventAggregator = eventAggregator;
        }

        public Task HandleAsync(ClearClipboardMessage message, CancellationToken cancellationToken)
        {
            return ClearClipboard();
        }

        public Task HandleAsync(LogoutBeginMessage message, CancellationToken cancellationToken)
        {
            return ClearClipboard();
        }

        private Task ClearClipboard()
        {
            _fileClipboardService.RemoveAll();
            // Published after RemoveAll, so listeners that query the service find it already
            // emptied.
            return _eventAggregator.PublishOnUIThreadAsync(new ClipboardContentChangedMessage(false));
        }
    }
}
