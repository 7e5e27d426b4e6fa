using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvriLix.Core.Functional
{
    /// <summary>
    /// Finds the assemblies that an assembly references, directly or through others, whose names
    /// start with a filter, and loads them into the domain.
    /// </summary>
    public static class AssemblyLocator
    {
        /// <summary>
        /// The root itself comes first; each assembly is listed once, and one that fails to load
        /// is listed but not followed.
        /// </summary>
        public static AssemblyName[] FindReferencedAssemblies(Assembly root, string filter)
        {
            var found = new List<AssemblyName>();
            Visit(found, AppDomain.CurrentDomain, root.GetName(), filter);
            return found.ToArray();
        }

        /// <summary>
        /// Takes an assembly of that full name already in the domain before loading it.
        /// </summary>
        public static Assembly FindAndLoadAssembly(AppDomain domain, AssemblyName assemblyName)
        {
            return domain.GetAssemblies().FirstOrDefault(asm => asm.FullName == assemblyName.FullName)
                ?? domain.Load(assemblyName);
        }

        private static void Visit(List<AssemblyName> found, AppDomain domain, AssemblyName assemblyName, string filter)
        {
            if (found.Any(asm => asm.FullName == assemblyName.FullName))
            {
                return;
            }

            found.Add(assemblyName);
            Assembly assembly;
            try
            {
                assembly = FindAndLoadAssembly(domain, assemblyName);
            }
            catch (System.Exception)
            {
                return;
            }

            foreach (AssemblyName reference in assembly.GetReferencedAssemblies())
            {
                if (reference.FullName.StartsWith(filter, StringComparison.CurrentCultureIgnoreCase))
                {
                    Visit(found, domain, reference, filter);
                }
            }
        }
    }
}
