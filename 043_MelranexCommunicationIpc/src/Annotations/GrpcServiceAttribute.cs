using System;

namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// Marks a class whose public methods other processes call over IPC, through the interfaces
    /// it implements as <see cref="IGrpcService{T}"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class GrpcServiceAttribute : Attribute
    {
    }
}
