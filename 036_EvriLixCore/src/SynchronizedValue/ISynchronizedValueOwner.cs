/*
 * Declares an async get and set of T, where the set takes an Rx Timestamped value.
 */
using System.Reactive;
using System.Threading.Tasks;

namespace EvriLix.Core.SynchronizedValue
{
    public interface ISynchronizedValueOwner<T>
    {
        Task SetValue(Timestamped<T> newValue);
        Task<T> GetValue();
    }
}
