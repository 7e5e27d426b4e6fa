using System;

namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// Marks an IPC service of which the process keeps a single instance, as RegisterGrpcServiceType
    /// registers it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class InstantiateSingleAttribute : Attribute
    {
    }
}
