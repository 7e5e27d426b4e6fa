using System;
using System.Collections.Generic;
using System.Linq;

namespace Melranex.Communication.Ipc.Chaining.Builders.Abstract
{
    /// <summary>
    /// Builds a chain of interceptors in the order they are added, ending in the terminal; each
    /// Build creates new interceptors.
    /// </summary>
    public abstract class ChainBuilderBase<TResult, TInterceptor, TTerminal>
    {
        private readonly List<Func<TInterceptor>> _interceptors = new List<Func<TInterceptor>>();
        private Func<TTerminal> _terminal;

        /// <summary>
        /// Adds an interceptor of type T, created with the constructor that takes these arguments.
        /// </summary>
        public ChainBuilderBase<TResult, TInterceptor, TTerminal> Add<T>(params object[] args)
            where T : TInterceptor
        {
            _interceptors.Add(() => (TInterceptor)Activator.CreateInstance(typeof(T), args));
            return this;
        }

        public ChainBuilderBase<TResult, TInterceptor, TTerminal> Terminate(Func<TTerminal> terminal)
        {
            _terminal = terminal;
            return this;
        }

        public ChainBuilderBase<TResult, TInterceptor, TTerminal> Terminate(TTerminal terminal)
        {
            return Terminate(() => terminal);
        }

        public TResult Build()
        {
            if (_terminal == null)
            {
                throw new InvalidOperationException("The chain has no terminal: call Terminate before Build.");
            }

            return Build(_interceptors.Select(create => create()).ToList(), _terminal());
        }

        protected abstract TResult Build(IReadOnlyList<TInterceptor> interceptors, TTerminal terminal);
    }
}
