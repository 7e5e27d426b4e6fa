/*
 * Message with one settable Success flag, false unless set.
 */
namespace EvriLix.Data.Client.Messages
{
    public class HardDeleteItemsFinished
    {
        public bool Success { get; set; }
    }
}
