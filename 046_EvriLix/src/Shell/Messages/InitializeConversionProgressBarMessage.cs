/*
 * Message carrying a total size as an unsigned 64-bit value, read-only after construction.
 */
namespace EvriLix.Shell.Messages
{
    public class InitializeConversionProgressBarMessage
    {
        public ulong TotalSize { get; }

        public InitializeConversionProgressBarMessage(ulong totalSize)
        {
            TotalSize = totalSize;
        }
    }
}
