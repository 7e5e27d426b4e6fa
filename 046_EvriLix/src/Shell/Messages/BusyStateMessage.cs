/*
 * Immutable message carrying a single busy flag, set at construction.
 */
namespace EvriLix.Shell.Messages
{
    public class BusyStateMessage
    {
        public bool IsBusy { get; }

        public BusyStateMessage(bool isBusy)
        {
            IsBusy = isBusy;
        }
    }
}
