/*
 * Message listing the locker ids touched by a starting copy or move. The constructor copies the
 * sequence, so later changes to the caller's list do not affect it.
 */
using System.Collections.Generic;

namespace EvriLix.Services.Messages {
    public class FileMoveCopyStartedMessage {
        public IList<string> TargetLockers { get; }

        public FileMoveCopyStartedMessage(IEnumerable<string> targetLockers) {
            TargetLockers = new List<string>(targetLockers);
        }
    }
}
