/*
 * Empty mediator notification whose type alone is the message, with no data.
 */
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Cloud.Messages
{
    public class InternetConnectionRestored : MediatorNotification
    {
    }
}
