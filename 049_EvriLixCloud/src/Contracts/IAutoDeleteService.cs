/*
 * Declares how soft-deleted files under one parent are checked for auto-deletion.
 */
using System;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Contracts
{
    public interface IAutoDeleteService {
        void CheckForAutoDeletion(RalveRiaTreeMetadataNodeInfo[] softDeletedFiles, Guid parentId);
    }
}
