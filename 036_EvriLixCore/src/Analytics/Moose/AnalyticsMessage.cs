namespace EvriLix.Core.Analytics.Moose
{
    /// <summary>
    /// One Moose event as it travels to the tray process: the kind of payload and the payload itself
    /// (see <see cref="IMooseAnalyticsManager.TriggerMooseAction(AnalyticsMessageType, object)"/>).
    /// </summary>
    public class AnalyticsMessage
    {
        public AnalyticsMessageType MessageType { get; }

        public object Message { get; }

        public AnalyticsMessage(AnalyticsMessageType messageType, object message)
        {
            MessageType = messageType;
            Message = message;
        }
    }
}
