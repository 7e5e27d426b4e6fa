/*
 * Contract for item creation services. A user key chain can be set up front, and Create takes
 * content, an item id and a key chain, with the item type defaulting to Folder.
 */
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Data.Enums;
using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace EvriLix.Infrastructure.Keys.Contracts
{
    public interface IItemCreationService
    {
        void SetUserKeyChain(UserKeyChain userKeyChain);

        Task<Result> Create(object content, Guid itemId, UserKeyChain keyChain, ItemType itemType = ItemType.Folder, Guid? rootFolder = null);
    }
}
