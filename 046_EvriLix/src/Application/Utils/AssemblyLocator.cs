/*
 * Makes sure the executing assembly and every assembly it transitively references whose full name
 * starts with "EvriLix" are loaded into the current AppDomain. It walks references depth-first
 * from the executing assembly and follows only names that match the prefix, ignoring case. An
 * assembly that is already loaded is reused when its full name matches; otherwise it is loaded
 * through AppDomain.Load. LoadMissingAssemblies returns the resolved set. It also passes
 * TaskRunner a pass that runs the static constructors of every exported type in the assembly
 * containing GridControl.
 */
using DevExpress.Xpf.Grid;
using EvriLix.Core.Functional;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace EvriLix.Application.Utils
{
    public static class AssemblyLocator
    {
        [SuppressMessage("ReSharper", "PrivateFieldCanBeConvertedToLocalVariable")]
        private const string AssemblyPrefixFilter = "EvriLix";

        public static Assembly[] LoadMissingAssemblies()
        {
            // The list also holds the executing assembly, whether or not its name matches the
            // filter; a load failure here, unlike during the walk, reaches the caller.
            var assemblies = FindReferencedAssemblies(AssemblyPrefixFilter)
                .Select(asm => FindLoadAssembly(AppDomain.CurrentDomain, asm)).ToArray();
            // The DevExpress initializer pass gets CancellationToken.None, so this token cannot
            // cancel it.
            TaskRunner.Run(InitilizeDXAssemblies, CancellationToken.None);
            return assemblies;
        }

        public static AssemblyName[] FindReferencedAssemblies(string filter)
        {
            var foundAssemblyNames = new List<AssemblyName>();
            RecurseFilterAssemblies(foundAssemblyNames, AppDomain.CurrentDomain,
                Assembly.GetExecutingAssembly().GetName(), filter);
            return foundAssemblyNames.ToArray();
        }

        private static void RecurseFilterAssemblies(List<AssemblyName> foundAssemblyNames, AppDomain domain,
            AssemblyName assemblyName, string filter)
        {
            // Names compare by full name, so a reference cycle or a repeated reference stops here
            // instead of recursing again.
            bool ExistsInList(AssemblyName asmToCheck)
            {
                return foundAssemblyNames.Any(asm => asmToCheck.FullName == asm.FullName);
            }

            if (ExistsInList(assemblyName))
                return;
            // The name is recorded before loading, so one that fails to load still appears in the
            // result and is not tried again.
            foundAssemblyNames.Add(assemblyName);
            Assembly assembly = null;
            try
            {
                assembly = FindLoadAssembly(domain, assemblyName);
            }
            catch (Exception) { return; }
            var referencedAssemblies = assembly.GetReferencedAssemblies();
            foreach (var refAssemblyName in referencedAssemblies)
                if (refAssemblyName.FullName.StartsWith(filter, StringComparison.CurrentCultureIgnoreCase))
                    RecurseFilterAssemblies(foundAssemblyNames, domain, refAssemblyName, filter);
        }

        private static Assembly FindLoadAssembly(AppDomain domain, AssemblyName assemblyName)
        {
            foreach (var asm in domain.GetAssemblies())
            {
                if (asm.FullName == assemblyName.FullName)
                    return asm;
            }

            // Reached only when no loaded assembly has the same full name; version, culture and
            // public key token must all match.
            return domain.Load(assemblyName);
        }

        private static void InitilizeDXAssemblies()
        {
            RunTypeInitializers(Assembly.GetAssembly(typeof(GridControl)));
        }

        private static void RunTypeInitializers(Assembly a)
        {
            var types = a.GetExportedTypes();
            // Each static constructor runs at most once per type, so repeating this for an already
            // initialized type does nothing.
            foreach (var t in types) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        }
    }
}
