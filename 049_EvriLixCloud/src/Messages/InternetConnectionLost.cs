/*
 * Empty mediator notification; the type alone is the message, carrying no data.
 */
using EvriLix.Data.Tray.MediatorModels;

namespace EvriLix.Cloud.Messages
{
    public class InternetConnectionLost : MediatorNotification
    {
    }
}
