/*
 * Autofac registration helpers for a MediatR setup. One registers a type as a singleton under
 * every closed INotificationHandler interface it implements. The other binds one constructor
 * parameter to a named service.
 */
using System;
using System.Linq;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using MediatR;

namespace EvriLix.Core.Extensions
{
    public static class AutofacExtensions
    {
        public static void RegisterNotificationTypes<T>(this ContainerBuilder builder)
        {
            // A type handling two notification kinds gets two separate registrations, each its own
            // singleton; a type with no such interface registers nothing.
            foreach (var h in typeof(T).GetInterfaces()
                .Where(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(INotificationHandler<>)))
                builder.RegisterType<T>().As(h).SingleInstance();
        }

        public static IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle>
            WithResolvedParameter<TLimit, TReflectionActivatorData, TStyle>
            (this IRegistrationBuilder<TLimit, TReflectionActivatorData, TStyle> registration,
                string parameterName,
                Type namedServiceType,
                string namedService)
            where TReflectionActivatorData : ReflectionActivatorData
        {
            // Matching is by parameter name only, ignoring its type; the named service is resolved
            // each time the component is constructed.
            return registration.WithParameter(new ResolvedParameter(
                (pi, ctx) => pi.Name == parameterName,
                (pi, ctx) => ctx.ResolveNamed(namedService, namedServiceType)));
        }
    }
}
