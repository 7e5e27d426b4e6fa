using System;

namespace EvriLix.Data.Config
{
    /// <summary>
    /// The ids of one of the user's lockers as the server keeps them, sealed to the user's key chain:
    /// the locker id, the user's mapping id for it, and its salt.
    /// </summary>
    public class ContainerGuids
    {
        public Guid Guid { get; set; }
        public Guid MappingId { get; set; }
        public string Salt { get; set; }
    }
}
