/*
 * Carries one settable IsEnabled flag, which is false by default.
 */
namespace EvriLix.Data.Client.Messages
{
    public class IsSoftDeleteEnabledChangedMessage
    {
        public bool IsEnabled { get; set; }
    }
}
