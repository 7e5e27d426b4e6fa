using System;

namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// Marks a class that one application process serves to the other over IPC; <see cref="Type"/> says which way
    /// the calls go.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ApplicationAttribute : Attribute
    {
        public GrpcServiceType Type { get; set; }
    }

    /// <summary>
    /// The direction of the calls to a service marked with <see cref="ApplicationAttribute"/>.
    /// </summary>
    public enum GrpcServiceType
    {
        MainToTray
    }
}
