#region

using System;
using System.Collections.Generic;
using System.Reflection;

using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.Routing.Common;
using Newtonsoft.Json;

#endregion

namespace Melranex.Communication.Ipc.Routing.Server {
    /// <summary>
    /// Wrapper Around the reflection invocators.
    /// </summary>
    public class CachedImplementor {
        /// <summary>
        /// The implementor.
        /// </summary>
        private readonly object _implementor;

        /// <summary>
        /// The implementor type.
        /// </summary>
        private readonly Type _implementorType;

        /// <summary>
        /// The cached method infos.
        /// </summary>
        private readonly
            Dictionary<string, ServerMethodInfoCachedReflectionInfo> _methods = new Dictionary<string,
                ServerMethodInfoCachedReflectionInfo>();

        /// <summary>
        /// Guards the method cache, since calls may arrive on several threads at once.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="CachedImplementor" /> class.
        /// </summary>
        /// <param name="implementor">The implementor.</param>
        public CachedImplementor(object implementor) {
            _implementor = implementor;
            _implementorType = implementor.GetType();
        }

        /// <summary>
        /// Gets the de serialized params of an message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="methodName">The method name.</param>
        /// <returns>The objects as params for invoking.</returns>
        private object[] GetParamsDeserialized(GrpcRequestMessage message, string methodName) {
            // Argument count comes from the method's signature. Fewer arguments in the message
            // throws on the index, and extra ones are ignored.
            var method = GetMethodByName(methodName);
            var argsForMethodInf = new object[method.ArgsType.Length];
            for (var index = 0; index < method.ArgsType.Length; index++) {
                // Each argument is JSON text deserialized to the declared parameter type, in
                // declaration order.
                argsForMethodInf[index] = JsonConvert.DeserializeObject(message.Arguments[index], method.ArgsType[index]);
            }

            return argsForMethodInf;
        }

        /// <summary>
        /// Gets the cached method.
        /// </summary>
        /// <param name="methodName">the method name global key.</param>
        /// <returns>The cached method.</returns>
        private ServerMethodInfoCachedReflectionInfo GetMethodByName(string methodName) {
            lock (_lock) {
                if (_methods.TryGetValue(methodName, out var meth)) {
                    return meth;
                }

                // Lookup is by name only, so an overloaded method name makes GetMethod throw an
                // ambiguous match.
                var methodInfo = _implementorType.GetMethod(methodName);
                if (methodInfo == null) {
                    // Thrown inside the lock, which is released on exit. Misses are not cached, so
                    // the next call looks the method up again.
                    throw new MelranexClientGrpcException(
                        "Cannot find method: '" + methodName + "' as part of type: " + _implementorType.FullName);
                }

                meth = new ServerMethodInfoCachedReflectionInfo(methodInfo);
                _methods[methodName] = meth;
                return meth;
            }
        }

        /// <summary>
        /// Invokes the method with serialized parmas.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="methodName">name of the method.</param>
        /// <returns>The dynamic invoke Result.</returns>
        internal object Invoke(GrpcRequestMessage message, string methodName) {
            var deserializeParams = GetParamsDeserialized(message, methodName);
            // Exceptions thrown by the target method arrive wrapped in a
            // TargetInvocationException.
            return GetMethodByName(methodName).Method.Invoke(_implementor, deserializeParams);
        }
    }
}
