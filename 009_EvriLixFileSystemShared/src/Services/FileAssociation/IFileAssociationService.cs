/*
 * Asynchronously checks whether the given items share a file association; the array may be null.
 */
using System.Threading.Tasks;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.Services.FileAssociation;

public interface IFileAssociationService
{
    Task<bool> CheckIfFilesHaveTheSameAssociation(FileStructureItem[]? items);
}
