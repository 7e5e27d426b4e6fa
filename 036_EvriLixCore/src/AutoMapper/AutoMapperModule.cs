/*
 * Wires AutoMapper into Autofac. Load takes the lazily loaded assembly list and registers each
 * concrete class there that implements one of five AutoMapper resolver, converter or
 * mapping-action interfaces, with a fresh instance per resolve. It then registers one shared
 * MapperConfiguration built from the assemblies' maps, and a new Mapper over it per resolve.
 */
using System;
using System.Linq;
using System.Reflection;
using Autofac;
using AutoMapper;
using EvriLix.Core.Functional;

namespace EvriLix.Core.AutoMapper
{
    public class AutoMapperModule : Autofac.Module
    {
        /// <summary>
        /// The list is loaded on the first Load call and reused if the same module instance loads
        /// again.
        /// </summary>
        private readonly Lazy<Assembly[]> assembliesToScan = new Lazy<Assembly[]>(() =>
            AssemblyLoader.LoadMissingAssemblies(Array.Empty<Type>()));

        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            Assembly[] assembliesToScan = this.assembliesToScan.Value;

            TypeInfo[] allTypes = assembliesToScan
                .Where(a => !a.IsDynamic && a.GetName().Name != nameof(AutoMapper))
                .Distinct()
                .SelectMany(a => a.DefinedTypes)
                .ToArray();

            Type[] openTypes =
            {
                typeof(IValueResolver<,,>),
                typeof(IMemberValueResolver<,,,>),
                typeof(ITypeConverter<,>),
                typeof(IValueConverter<,>),
                typeof(IMappingAction<,>),
            };

            foreach (TypeInfo type in openTypes.SelectMany(openType => allTypes.Where(t =>
                t.IsClass && !t.IsAbstract && ImplementsGenericInterface(t.AsType(), openType))))
            {
                builder.RegisterType(type.AsType()).InstancePerDependency();
            }

            builder.Register<IConfigurationProvider>(ctx => new MapperConfiguration(cfg => { cfg.AddMaps(assembliesToScan); })).SingleInstance();
            builder.Register<IMapper>(ctx => new Mapper(ctx.Resolve<IConfigurationProvider>())).InstancePerDependency();
        }

        private static bool ImplementsGenericInterface(Type type, Type interfaceType)
        {
            return IsGenericType(type, interfaceType)
                || type.GetTypeInfo().ImplementedInterfaces.Any(@interface => IsGenericType(@interface, interfaceType));
        }

        private static bool IsGenericType(Type type, Type genericType)
        {
            TypeInfo typeInfo = type.GetTypeInfo();
            // The IsGenericType check comes first because GetGenericTypeDefinition throws on a
            // non-generic type.
            return typeInfo.IsGenericType && type.GetGenericTypeDefinition() == genericType;
        }
    }
}
