using System;
using System.Reflection;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Ioc
{
    /// <summary>
    /// The app's IInstanceLoader: resolves through the AutofacBootstrapper that hands itself in
    /// through Initialize once its container is built.
    /// </summary>
    [AppScope(Scope.Singleton, true, AppUsing.Main)]
    public class InstanceLoader : IInstanceLoader
    {
        private AutofacBootstrapper _bootstrapper;

        public void Initialize(AutofacBootstrapper bootstrapper)
        {
            _bootstrapper = bootstrapper;
        }

        public T GetInstance<T>()
        {
            return GetInstance<T>(typeof(T));
        }

        public T GetInstance<T>(Enum enumValue) where T : class
        {
            Type classType = enumValue.GetClassType();

            return classType == null ? default(T) : GetInstance<T>(classType);
        }

        /// <summary>
        /// Prefers a registration; otherwise constructs the type through reflection, resolving the
        /// arguments of its first public constructor from the container.
        /// </summary>
        public T GetInstance<T>(Type classType)
        {
            object o = _bootstrapper.GetOptionalInstanceOf(classType);
            return o != null ? (T)o : (T)Activator.CreateInstance(classType, GetTypeConstructorParameters(classType));
        }

        private object[] GetTypeConstructorParameters(Type t)
        {
            ConstructorInfo[] constructorInfos = t.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            if (constructorInfos.Length < 1)
            {
                return new object[] { };
            }

            ParameterInfo[] parameters = constructorInfos[0].GetParameters();

            var ret = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                ret[i] = _bootstrapper.GetInstanceOf(parameters[i].ParameterType);
            }

            return ret;
        }
    }
}
