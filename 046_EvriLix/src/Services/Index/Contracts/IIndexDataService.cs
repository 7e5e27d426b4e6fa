/*
 * Contract for persisting a locker's file index: initialize with locker and root paths, save
 * items, load stored entries, plus a semaphore guarding index creation.
 */
using System.Collections.Generic;
using System.Threading;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Services.Index.Models;
using System.Threading.Tasks;

namespace EvriLix.Services.Index.Contracts;

public interface IIndexDataService
{
    SemaphoreSlim CreateIndexSemaphore { get; }
    
    Task Initialize(string lockerPath, string rootFolder);

    Task                     Save(FileExplorerItem[] files);
    IDictionary<string, DBIndex> Load();
}
