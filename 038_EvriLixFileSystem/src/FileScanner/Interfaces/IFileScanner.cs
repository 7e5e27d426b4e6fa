using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.FileScanner.Interfaces
{
    public interface IFileScanner
    {
        Task<IEnumerable<FileStructureItem>> GetPathsByKeywords(string filterString, string extensionsWhitelist);
    }
}
