/*
 * Declares one async call that passes a new T value on.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.SynchronizedValue
{
    public interface ISynchronizedValueConsumer<T>
    {
        Task PropagateValue(T newValue);
    }
}
