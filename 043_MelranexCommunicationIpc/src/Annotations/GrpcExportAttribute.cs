using System;

namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// Marks a class that serves ExportedType over IPC from the Owner process.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class GrpcExportAttribute : Attribute
    {
        public Type ExportedType { get; set; }

        public OwnerProcess Owner { get; set; }
    }

    public enum OwnerProcess
    {
        UI,
    }
}
