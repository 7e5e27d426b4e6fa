/*
 * Carries a total file size and the bytes transferred so far, both unsigned and fixed at
 * construction. Example: 1,000 of 4,000 bytes is built as (4000, 1000), with the total first.
 */
namespace EvriLix.Shell.Messages
{
    public class UpdateProgressBarMessage
    {
        public ulong TotalFileSize { get; }

        public ulong TotalBytesTransferred { get; }

        public UpdateProgressBarMessage(ulong totalFileSize, ulong totalBytesTransferred)
        {
            TotalFileSize = totalFileSize;
            TotalBytesTransferred = totalBytesTransferred;
        }
    }
}
