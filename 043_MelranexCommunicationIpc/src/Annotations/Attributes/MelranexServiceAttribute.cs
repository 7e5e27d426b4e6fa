using System;

namespace Melranex.Communication.Ipc.Annotations.Attributes
{
    /// <summary>
    /// Marks a class that serves its interface to the other processes over IPC.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MelranexServiceAttribute : Attribute
    {
    }
}
