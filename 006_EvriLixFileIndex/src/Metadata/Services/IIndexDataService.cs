/*
 * Persists and reloads a locker's index metadata; Initialize must run before Load or Save to set
 * the locker path.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using EvriLix.Data.FileIndex;
using EvriLix.FileIndex.Metadata.Models;

namespace EvriLix.FileIndex.Metadata.Services
{
    public interface IIndexDataService
    {
        Task Initialize(string lockerPath);
        Task Save(IndexFile[] files);
        IDictionary<string, DBIndex> Load();
    }
}
