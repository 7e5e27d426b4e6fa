/*
 * Uses reflection to check that an interface and its server implementation can be exposed over the
 * routed IPC channel. `IsCompatibleGrpcServerImplementation` is the public entry point. It first
 * validates every interface method's return and parameter types, then requires a non-null
 * instance, and finally requires that each interface method name resolve to one public method on
 * the instance's runtime type. The type checks recurse through array element types, List item
 * types and public instance properties. They reject interfaces, Task, IPAddress and Type.
 * Unsupported types raise InvalidOperationException, while implementation problems raise
 * MelranexClientGrpcException.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.Ipc.Core.Logging;
using Melranex.Communication.Ipc.Annotations.Utilities.PipesWatcher;

namespace Melranex.Communication.Ipc.Routing.Common
{
    public static class GrpcRoutedValidators
    {
        /// <summary>
        /// Types that are refused wherever they occur as a parameter, result, array element or
        /// property type. The match is exact, so a type derived from one of these is not caught by
        /// this list.
        /// </summary>
        static readonly Type[]  NotSerializableTypes           = {
            typeof(Task), 
            typeof(IPAddress), 
            typeof(Type)
        };

        public static void IsCompatibleGrpcServerImplementation(Type interfaceType, object instance)
        {
            ValidateInterfaceCompatibleWithGrpc(interfaceType);

            if (instance == null)
            {
                throw new MelranexClientGrpcException(
                    $"Services implementation for type {interfaceType.FullName} has to be non-null.",
                    ErrorCode.GrpcImplementationNotFound);
            }
            
            if (!interfaceType.IsInterface)
            {
                throw new MelranexClientGrpcException(
                    $"The type exposed is not an interface {interfaceType.FullName}",
                    ErrorCode.GrpcImplementationNotFound);
            }
            var implementedInstanceType = instance.GetType();
            
            // `GetMethods` on an interface returns only the methods it declares, so members
            // inherited from base interfaces are not checked here.
            foreach (var interfaceMethod in interfaceType.GetMethods())
            {
                ValidateIfInterfaceMethodIsImplementedPubliclyInImplementation(interfaceType, implementedInstanceType, interfaceMethod);
            }
        }
        
        private static void ValidateInterfaceCompatibleWithGrpc(Type targetInterface)
        {
            if (!targetInterface.IsInterface)
            {
                throw new InvalidOperationException($"Type: '${targetInterface.FullName}' is not an interface. IPC/Grpc library allows targeting only interfaces. ");
            }

            var methodInfos = targetInterface.GetMethods();

            foreach (var methodInfo in methodInfos)
            {
                ValidateInterfaceMethod(methodInfo);
            }
        }

        /// <summary>
        /// Each parameter type is checked with list items included, so a `List&lt;Foo&gt;`
        /// parameter also has `Foo` validated.
        /// </summary>
        private static void ValidateInterfaceMethod(MethodInfo methodInfo)
        {
            ValidateReturnType(methodInfo);
            var parameters = methodInfo.GetParameters();
            foreach (var parameterInfo  in parameters)
            {
                parameterInfo.ParameterType.IsValidSerializableType();
            }
        }

        private static void ValidateReturnType(MethodInfo methodInfo)
        {
            //This need to be Task<Something> or Task => Something otherwise would not be serializable.
            Type returnType = methodInfo.ReturnType;

            //Check if task is not generic: 
            if (!returnType.IsGenericType)
            {
                if (returnType == typeof(Task))
                {
                    return;
                }

                returnType.IsValidSerializableType();
                return;
            }

            // A generic result must be `Task<T>`. Any other generic, for example a `List<int>`
            // returned directly, is refused even if it could be serialized.
            if (!(returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>)))
            {
                var simpleMethodSignature = SimpleMethodSignature(methodInfo);
                throw new InvalidOperationException($"Return type for IPC calls have to be a task. Method: {simpleMethodSignature}");
            }
            
            try
            {
                // For `Task<List<Foo>>`, the argument `List<Foo>` is checked with list items
                // included, so `Foo` and its properties are validated. Any failure is rethrown
                // with the method signature.
                returnType.GetGenericArguments()[0].IsValidSerializableType();
            }
            catch (Exception ex)
            {
                var simpleMethodSignature = SimpleMethodSignature(methodInfo);
                throw new InvalidOperationException(
                    $"Return type is not serializable. Method: {simpleMethodSignature}. Reason: {ex.Message}.");
            }
        }

        private static void ValidateGenericTypeOfT(this Type targetType, Type genericTargetType)
        {
            // Only types built from the given open generic are inspected. Any other generic type
            // passes here without its type arguments being inspected.
            if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == genericTargetType)
            {
                GetFirstGenericType(targetType).IsValidSerializableType();
            }
        }

        private static Type GetFirstGenericType(this Type targetType)
        {
            return targetType.GetGenericArguments()[0];
        }

        /// <summary>
        /// Types whose type code is not Object, such as primitives, string, DateTime, decimal and
        /// enums, pass at once. A List's item type is checked where the list is a method's own
        /// parameter or result, not where it is a property: a class may build such a list from
        /// its JSON constructor, as NLCloudSyncResult does.
        /// </summary>
        private static void IsValidSerializableType(this Type typeToSerialize, bool checkListItems = true)
        {
            // `TypeCode` is Object only for types outside the built-in set. Primitives, string,
            // DateTime, decimal and enums return here before any other check.
            if (!typeToSerialize.IsObjectType())
            {
                return;
            }

            if (typeToSerialize.IsInterface)
            {
                throw new InvalidOperationException($"Cannot serialize the type for GRPC : '${typeToSerialize.FullName}'.");
            }
            
            if (typeToSerialize.IsArray)
            {
                // The element type is validated recursively. The array type itself then continues
                // through the checks below.
                typeToSerialize.GetElementType().IsValidSerializableType(checkListItems);
            }

            if (NotSerializableTypes.Contains(typeToSerialize))
            {
                throw new InvalidOperationException($"IPC cannot serialize '{typeToSerialize.FullName}'.");
            }

            //If type is not generic just check if all it's public properties are serializable: 
            if (!typeToSerialize.IsGenericType)
            {
                ValidateIfPropertiesOfObjectAreSerializable(typeToSerialize);
                return;
            }

            if (typeToSerialize.GetGenericTypeDefinition() == typeof(Task<>))
            {
                throw new InvalidOperationException("IPC cannot serialize Task themselves.");
            }
            
            // This is false when coming from a property check, so a `List<T>` property is accepted
            // without looking at `T`.
            if (checkListItems)
            {
                ValidateGenericTypeOfT(typeToSerialize, typeof(System.Collections.Generic.List<>));
            }
        }

        private static void ValidateIfPropertiesOfObjectAreSerializable(Type typeToSerialize)
        {
            // `GetProperties()` returns only public properties, so private state is never checked.
            var typeProperties =  typeToSerialize.GetProperties();
            
            foreach (var propertyInfo in typeProperties)
            {
                if (!propertyInfo.IsPropertyStatic())
                {
                    try
                    {
                        // Nested types inherit `checkListItems` false. The message names the outer
                        // type and the property, wrapping the inner reason.
                        propertyInfo.PropertyType.IsValidSerializableType(checkListItems: false);
                    }
                    catch (Exception exception)
                    {
                        throw new InvalidOperationException(
                            $"IPC cannot serialize type: {typeToSerialize.FullName} with property: '{propertyInfo.Name}'. Reason: '{exception.Message}'.");
                    }
                }
            }
        }

        private static bool IsPropertyStatic(this PropertyInfo property)
        {
            // A property counts as static only if it is readable and its first accessor is static.
            // A write-only property is always treated as an instance property and is checked.
            return property.CanRead && property.GetAccessors(true)[0].IsStatic;
        }

        private static bool IsObjectType(this Type typeToSerialize)
        {
            return Type.GetTypeCode(typeToSerialize) == TypeCode.Object;
        }

        /// <summary>
        /// Builds a short signature from simple type names. For example, `Task&lt;string&gt;
        /// GetUser(string, int)` becomes "Task`1 GetUser(String, Int32)", because `Type.Name` keeps
        /// the generic arity suffix.
        /// </summary>
        private static string SimpleMethodSignature(MethodInfo methodInfo)
        {
            var returnType = methodInfo.ReturnType.Name;
            var methodName = methodInfo.Name;
            var argsTypes = methodInfo.GetParameters().Select(p => p.ParameterType.Name);

            return $"{returnType} {methodName}({string.Join(", ", argsTypes)})";
        }

        private static void ValidateIfInterfaceMethodIsImplementedPubliclyInImplementation(
            Type interfaceType, Type instanceType, MethodInfo interfaceMethod)
        {
            var interfaceMethodSignature = SimpleMethodSignature(interfaceMethod);
            
            try
            {
                // `GetMethod(name)` searches only public methods and matches by name alone. An
                // explicit interface implementation is not public, so it returns null here.
                // Parameter types are not compared.
                if (instanceType.GetMethod(interfaceMethod.Name) == null)
                {
                    throw new MelranexClientGrpcException(
                        $"Method '{interfaceMethod.Name}' is defined as public by {interfaceType.Name} but it is not defined as such by implementor: {instanceType.FullName}. " +
                        $"Make public this method signature: '{interfaceMethodSignature}'.",
                        ErrorCode.GrpcImplementationNotFound);
                }
            }
            catch (AmbiguousMatchException)
            {
                
                // Raised when the implementor has overloads with this name, because the lookup by
                // name cannot choose between them.
                throw new MelranexClientGrpcException(
                    $"Multiple public methods are named: '{interfaceMethod.Name}' in type: '{instanceType.FullName}'. " +
                    $"Keep public only method with signature: '{interfaceMethodSignature}'.",
                    ErrorCode.GrpcServerConstructRoutingFailed);
            }
            catch (Exception ex)
            {
                throw new MelranexClientGrpcException(
                    $"Error accessing this method: '{interfaceMethodSignature}' in type: '{instanceType.FullName}'.",
                    ErrorCode.GrpcServerConstructRoutingFailed, ex);
            }
        }
    }
}
