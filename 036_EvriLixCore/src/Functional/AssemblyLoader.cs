using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using EvriLix.Core.Extensions;

namespace EvriLix.Core.Functional
{
    public static class AssemblyLoader
    {
        /// <summary>
        /// Loads every assembly the entry assembly references under the EvriLix name and returns
        /// them; static constructors of the extra types' assemblies run in the background.
        /// </summary>
        public static Assembly[] LoadMissingAssemblies(params Type[] additionalTypes)
        {
            Assembly[] assemblies = AssemblyLocator.FindReferencedAssemblies(ApplicationSettings.EntryAssembly, "EvriLix")
                .SelectToArray(asm => AssemblyLocator.FindAndLoadAssembly(AppDomain.CurrentDomain, asm));

            // Not awaited, so type initializers may still be running after this returns.
            TaskRunner.Run(InitializeAdditionalAssemblies, additionalTypes);

            return assemblies;
        }

        private static void InitializeAdditionalAssemblies(Type[] assemblyTypes)
        {
            foreach (Type type in assemblyTypes)
            {
                RunTypeInitializers(Assembly.GetAssembly(type));
            }
        }

        private static void RunTypeInitializers(Assembly a)
        {
            foreach (var type in a.GetExportedTypes())
            {
                // Forces static constructors of every exported type in the assembly to run now.
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }
    }
}
