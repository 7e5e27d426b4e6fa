using EvriLix.Core.Topics.Common.FileEvents;

namespace EvriLix.Core.Topics.FileSystem.Local
{
    /// <summary>
    /// The file events of a local locker (016's FileEventsService); FileEventsWrapper takes it beside the cloud
    /// one, so each is registered under its own interface.
    /// </summary>
    public interface IFileEventsService : ICommonFileEventsService
    {
    }
}
