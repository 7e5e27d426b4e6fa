/*
 * Creates vault items from content under a chosen id and type: CreateItem reports a Result, and
 * GenerateItem returns the VaultItem itself.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Vault;

namespace EvriLix.Infrastructure.Keys.Contracts
{
    public interface IItemCreateService
    {
        Task<Result> CreateItem(object content, Guid itemId, ItemType itemType);

        Task<VaultItem> GenerateItem(object content, Guid itemId, ItemType itemType);
    }
}
