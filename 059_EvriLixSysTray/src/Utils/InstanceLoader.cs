/*
 * Creates objects for callers and prefers the Autofac container. GetInstance by type returns a
 * registered instance when one exists. Otherwise it constructs the type with reflection and fills
 * each constructor argument from the container. The enum overload first maps the value to a class
 * type, and the runtime-parameter overloads pass their arguments straight to the container.
 */
namespace EvriLix.SysTray.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using EvriLix.Core.Contracts;
    using EvriLix.Core.Extensions;
    using EvriLix.Core.Helpers;
    using EvriLix.SystemBase.Utils;
    using EvriLix.SysTray.IoC;

    [AppScope(Scope.AppClient, true, AppUsing.SysTray)]
    public class InstanceLoader : IInstanceLoader
    {
        public T GetInstance<T>()
        {
            return this.GetInstance<T>(typeof(T));
        }

        public T GetInstance<T>(Enum enumValue) where T : class
        {
            Type classType = enumValue.GetClassType();

            // An enum value with no mapped class yields null rather than an exception.
            return classType == null ? (default(T)) : this.GetInstance<T>(classType);
        }

        public T GetInstance<T>(Type classType)
        {
            object instance = AutofacInitializer.GetOptionalInstanceOf(classType);
            // On the fallback path the type need not be registered itself, but every parameter of
            // its chosen constructor must be resolvable from the container.
            return instance != null ? (T) instance : (T)Activator.CreateInstance(classType, this.GetTypeConstructorParameters(classType));
        }

        public T GetInstanceWithRuntimeParameters<T>(object[] parameters)
        {
            return (T)AutofacInitializer.GetInstanceWithRuntimeParameters(typeof(T), parameters);
        }

        public T GetInstanceWithRuntimeParameters<T>(Type type, object[] parameters)
        {
            return (T)AutofacInitializer.GetInstanceWithRuntimeParameters(type, parameters);
        }

        public T GetInstanceWithRuntimeParameters<T>(Type type, Dictionary<Type, object> parameters)
        {
            return (T)AutofacInitializer.GetInstanceWithRuntimeParameters(type, parameters);
        }

        public T GetInstanceWithRuntimeParameters<T>(Dictionary<Type, object> parameters)
        {
            return (T)AutofacInitializer.GetInstanceWithRuntimeParameters(typeof(T), parameters);
        }

        private object[] GetTypeConstructorParameters(Type t)
        {
            ConstructorInfo[] constructorInfos = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (constructorInfos.Length < 1)
            {
                return new object[] { };
            }

            // Only the first public constructor that reflection returns is used. When there are
            // several, their order is not fixed, so which one is used is not guaranteed.
            ParameterInfo[] parameters = constructorInfos[0].GetParameters();

            var ret = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                ret[i] = parameters[i] != null ? AutofacInitializer.GetInstanceOf(parameters[i].ParameterType) : null;
            }

            return ret;
        }
    }
}
