using EvriLix.Data.Enums;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// What the app is to do with a locker when it starts or is asked to: the action, the locker's (or
    /// the folder's) path and where the request came from.
    /// </summary>
    public class LockerInitializationAction
    {
        public LockerAction Action { get; }

        public string Path { get; }

        public LockerSource Source { get; }

        public LockerInitializationAction(LockerAction action, string path, LockerSource source = LockerSource.Undefined)
        {
            Action = action;
            Path = path;
            Source = source;
        }
    }
}
