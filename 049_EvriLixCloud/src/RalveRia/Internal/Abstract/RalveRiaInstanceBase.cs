/*
 * Guards every call into the native bridge interface: a call first throws
 * RalveRiaNotInitializedException when no interface was given, then counts itself on the
 * instance's Interlock while it runs. Any exception the call throws is rethrown as
 * RalveRiaGeneralException, with the original message and the original exception as inner
 * exception. Subclasses keep the interface passed to the constructor and route each call through
 * the WrapException overload that matches its argument count, from none to five. Increment before
 * the call and Decrement in finally keep the count balanced whether the call returns or throws.
 */
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Core.Functional;
using System;
using System.Runtime.CompilerServices;

namespace EvriLix.Cloud.RalveRia.Internal.Abstract
{
    /// <summary>
    /// Base for wrappers around the native core interface; every guarded call goes through a
    /// WrapException overload so that failures surface as RalveRiaGeneralException.
    /// </summary>
    internal class RalveRiaInstanceBase
    {
        /// <summary>
        /// The constructor accepts null here; ThrowIfNotInitialized is the only place that checks
        /// it.
        /// </summary>
        protected readonly ralveria_bridge.RalveriaInterface InterfaceInstance;

        /// <summary>
        /// One counter per instance, raised for the duration of each wrapped call; it is public, so
        /// code outside the class can read it.
        /// </summary>
        public Interlock Interlock { get; }

        internal RalveRiaInstanceBase(ralveria_bridge.RalveriaInterface instance)
        {
            InterfaceInstance = instance;
            Interlock = new Interlock();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ThrowIfNotInitialized()
        {
            if (InterfaceInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TReturn WrapException<TReturn>(Func<TReturn> method)
        {
            // This runs outside the try, so a missing interface throws
            // RalveRiaNotInitializedException unwrapped and never touches the Interlock.
            ThrowIfNotInitialized();
            Interlock.Increment();

            try
            {
                return method();
            }
            catch (Exception ex)
            {
                // Every exception type is wrapped here, including a RalveRiaGeneralException from
                // a nested wrapped call, so callers only ever see this type.
                throw new RalveRiaGeneralException(ex.Message, ex);
            }
            finally
            {
                // This runs on both success and failure, so each Increment above is matched by
                // exactly one Decrement.
                Interlock.Decrement();
            }
        }

        /// <summary>
        /// Same steps as the parameterless overload; the arguments are handed to the delegate in
        /// order, and nothing else differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TReturn WrapException<T1, TReturn>(Func<T1, TReturn> method, T1 param1)
        {
            ThrowIfNotInitialized();
            Interlock.Increment();

            try
            {
                return method(param1);
            }
            catch (Exception ex)
            {
                throw new RalveRiaGeneralException(ex.Message, ex);
            }
            finally
            {
                Interlock.Decrement();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TReturn WrapException<T1, T2, TReturn>(Func<T1, T2, TReturn> method, T1 param1, T2 param2)
        {
            ThrowIfNotInitialized();
            Interlock.Increment();

            try
            {
                return method(param1, param2);
            }
            catch (Exception ex)
            {
                throw new RalveRiaGeneralException(ex.Message, ex);
            }
            finally
            {
                Interlock.Decrement();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TReturn WrapException<T1, T2, T3, TReturn>(Func<T1, T2, T3, TReturn> method, T1 param1, T2 param2, T3 param3)
        {
            ThrowIfNotInitialized();
            Interlock.Increment();

            try
            {
                return method(param1, param2, param3);
            }
            catch (Exception ex)
            {
                throw new RalveRiaGeneralException(ex.Message, ex);
            }
            finally
            {
                Interlock.Decrement();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TReturn WrapException<T1, T2, T3, T4, TReturn>(Func<T1, T2, T3, T4, TReturn> method, T1 param1, T2 param2, T3 param3, T4 param4)
        {
            ThrowIfNotInitialized();
            Interlock.Increment();

            try
            {
                return method(param1, param2, param3, param4);
            }
            catch (Exception ex)
            {
                throw new RalveRiaGeneralException(ex.Message, ex);
            }
            finally
            {
                Interlock.Decrement();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected TReturn WrapException<T1, T2, T3, T4, T5, TReturn>(Func<T1, T2, T3, T4, T5, TReturn> method, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5)
        {
            ThrowIfNotInitialized();
            Interlock.Increment();

            try
            {
                return method(param1, param2, param3, param4, param5);
            }
            catch (Exception ex)
            {
                throw new RalveRiaGeneralException(ex.Message, ex);
            }
            finally
            {
                Interlock.Decrement();
            }
        }
    }
}
