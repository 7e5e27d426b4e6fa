/*
 * Declares an asynchronous delete of a path using a rented handle holder.
 */
using EvriLix.Shared.Utility.Handles;
using System.Threading.Tasks;

namespace EvriLix.FileTreeModule.Contracts;

internal interface IAbandonedDeleter
{
    Task Delete(string path, RentedHandleHolder handleHolder);
}
