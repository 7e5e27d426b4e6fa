using System;
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts
{
    /// <summary>
    /// The file operation that stands for a locker's cloud sync while it runs; Complete ends it.
    /// </summary>
    public interface IFileCloudOperation
    {
        Guid Id { get; }

        Task Complete();
    }
}
