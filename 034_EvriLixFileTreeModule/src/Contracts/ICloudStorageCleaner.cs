/*
 * Defines an asynchronous Scan and a dictionary mapping GUID keys to GUID sets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.FileTreeModule.Contracts;

public interface ICloudStorageCleaner
{
    Task Scan();

    IDictionary<Guid, HashSet<Guid>> LockersWithoutContent { get; }
}
