// Stand-in for the WPF half of Caliburn.Micro (only Caliburn.Micro.Core is served): the assemblies that views
// are looked up in, as the bootstrapper selects them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public static class AssemblySource
    {
        private static readonly List<Assembly> Assemblies = new();
        private static Dictionary<string, Type> _typesByName;

        public static IReadOnlyList<Assembly> Instance => Assemblies;

        public static void AddRange(IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies.Where(a => a != null && !Assemblies.Contains(a)))
                Assemblies.Add(assembly);
            _typesByName = null;
        }

        public static Type FindTypeByName(string fullName)
        {
            _typesByName ??= Assemblies
                .SelectMany(GetTypes)
                .GroupBy(t => t.FullName)
                .ToDictionary(g => g.Key, g => g.First());
            return _typesByName.TryGetValue(fullName, out var type) ? type : null;
        }

        private static IEnumerable<Type> GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
