/*
 * Message carrying one KeepOriginal flag, set at construction and settable afterwards.
 */
namespace EvriLix.Shell.Messages
{
    public class KeepOriginalLockerMessage
    {
        public bool KeepOriginal { get; set; }   

        public KeepOriginalLockerMessage(bool keepOriginal)
        {
            KeepOriginal = keepOriginal;
        }
    }
}
