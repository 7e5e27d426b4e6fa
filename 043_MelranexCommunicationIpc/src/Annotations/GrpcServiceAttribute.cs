using System;
using Melranex.Communication.Ipc.AutoFac.Annotations;
using EvriLix.SystemBase.Utils;

namespace Melranex.Communication.Ipc.Annotations
{
    /// <summary>
    /// Marks a class whose public methods other processes call over IPC, through the interfaces
    /// it implements as <see cref="IGrpcService{T}"/>; the arguments tell how it is registered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class GrpcServiceAttribute : Attribute
    {
        public GrpcServiceAttribute()
        {
        }

        public GrpcServiceAttribute(Type serviceType, Scope scope, RegistrationScope registrationScope)
        {
            ServiceType = serviceType;
            Scope = scope;
            RegistrationScope = registrationScope;
        }

        public GrpcServiceAttribute(RegisterType registerType)
        {
            RegisterType = registerType;
        }

        public GrpcServiceAttribute(RegisterType registerType, RegisterWith registerWith)
        {
            RegisterType = registerType;
            RegisterWith = registerWith;
        }

        public Type ServiceType { get; }

        public Scope Scope { get; }

        public RegistrationScope RegistrationScope { get; }

        public RegisterType RegisterType { get; }

        public RegisterWith? RegisterWith { get; }
    }

    /// <summary>
    /// Which processes a service's registration spans.
    /// </summary>
    public enum RegistrationScope
    {
        ClientServer,
        CLientClient,
    }
}
