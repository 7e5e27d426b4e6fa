/*
 * Holds a method together with its return type and parameter types. They are read once in the
 * constructor and kept in read-only properties.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Melranex.Communication.Ipc.Routing.Server
{
    /// <summary>
    /// Stores reflected information about server type and its methods.
    /// </summary>
    internal class ServerMethodInfoCachedReflectionInfo
    {
        public ServerMethodInfoCachedReflectionInfo(MethodInfo method)
        {
            Method = method;
            ReturnType = Method.ReturnType;
            ArgsType = Method.GetParameters().Select(par => par.ParameterType).ToArray();
        }
        
        public MethodInfo Method { get; }
        public Type ReturnType { get; }
        public Type[] ArgsType { get; }
    }
}
