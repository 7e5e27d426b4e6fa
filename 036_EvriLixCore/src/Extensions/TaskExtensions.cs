using System.Threading.Tasks;

namespace EvriLix.Core.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// A value already computed, as a completed task.
        /// </summary>
        public static Task<T> AsTask<T>(this T value) => Task.FromResult(value);
    }
}
