using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Core.UserSession
{
    /// <summary>
    /// Holds the live listeners of user changes and updates, and tells each of them in turn.
    /// </summary>
    public class UserChangedEventsSink
    {
        private readonly object _lock = new object();
        private readonly List<IListenUserChanged> _changeListeners = new List<IListenUserChanged>();
        private readonly List<IListenUserUpdated> _updateListeners = new List<IListenUserUpdated>();

        public void AddListener(IListenUserChanged listener)
        {
            lock (_lock) _changeListeners.Add(listener);
        }

        public void AddListener(IListenUserUpdated listener)
        {
            lock (_lock) _updateListeners.Add(listener);
        }

        public void RemoveListener(IListenUserChanged listener)
        {
            lock (_lock) _changeListeners.Remove(listener);
        }

        public void RemoveListener(IListenUserUpdated listener)
        {
            lock (_lock) _updateListeners.Remove(listener);
        }

        public Task NotifyOfChange(User user)
        {
            IListenUserChanged[] listeners;
            lock (_lock) listeners = _changeListeners.ToArray();
            foreach (var listener in listeners)
            {
                listener.OnUserChanged(user);
            }

            return Task.CompletedTask;
        }

        public void NotifyOfUpdate(User user)
        {
            IListenUserUpdated[] listeners;
            lock (_lock) listeners = _updateListeners.ToArray();
            foreach (var listener in listeners)
            {
                listener.OnUserUpdated(user);
            }
        }
    }
}
