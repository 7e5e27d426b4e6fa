// Stand-in for ImpromptuInterface (not served): wraps an object, typically a DynamicObject, in a
// proxy that implements an interface; each interface call goes to the object's member of that name.
using System;
using System.Dynamic;
using System.Linq;
using System.Reflection;

namespace ImpromptuInterface
{
    /// <summary>
    /// Implemented by every proxy; Original is the wrapped object.
    /// </summary>
    public interface IActLikeProxy
    {
        object Original { get; }
    }

    public static class Impromptu
    {
        public static TInterface ActLike<TInterface>(object original) where TInterface : class
        {
            var proxy = DispatchProxy.Create<TInterface, ActLikeProxy>();
            ((ActLikeProxy)(object)proxy).Original = original;
            return proxy;
        }
    }

    public class ActLikeProxy : DispatchProxy, IActLikeProxy
    {
        public object Original { get; internal set; }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            args = args ?? new object[0];
            if (Original is DynamicObject dynamicObject)
            {
                if (!dynamicObject.TryInvokeMember(new MemberBinder(targetMethod.Name, args.Length), args, out var result))
                {
                    throw new MissingMethodException(Original.GetType().FullName, targetMethod.Name);
                }

                return result;
            }

            var method = Original.GetType().GetMethods()
                .FirstOrDefault(m => m.Name == targetMethod.Name && m.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException(Original.GetType().FullName, targetMethod.Name);
            return method.Invoke(Original, args);
        }

        private sealed class MemberBinder : InvokeMemberBinder
        {
            public MemberBinder(string name, int argumentCount)
                : base(name, false, new CallInfo(argumentCount))
            {
            }

            public override DynamicMetaObject FallbackInvokeMember(DynamicMetaObject target, DynamicMetaObject[] args, DynamicMetaObject errorSuggestion) =>
                throw new NotSupportedException();

            public override DynamicMetaObject FallbackInvoke(DynamicMetaObject target, DynamicMetaObject[] args, DynamicMetaObject errorSuggestion) =>
                throw new NotSupportedException();
        }
    }
}
