/*
 * Message whose IsProcessing flag, fixed at construction, reports whether a move or copy is under
 * way.
 */
namespace EvriLix.Services.Messages {
    public class FileMoveCopyChangedMessage {
        public bool IsProcessing { get; private set; }

        public FileMoveCopyChangedMessage(bool isProcessing) {
            IsProcessing = isProcessing;
        }
    }
}
