/*
 * Declares a T value with an observable change stream, a synchronous set and an async get.
 */
using System;
using System.Threading.Tasks;

namespace EvriLix.Core.SynchronizedValue
{
    public interface ISynchronizedValue<T>
    {
        IObservable<T> Changes { get; }
        void SetValue(T newValue);
        Task<T> GetValue();
    }
}
