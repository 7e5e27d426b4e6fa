/*
 * Updates an existing item's content by id, reporting the outcome as a Result.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Infrastructure.Keys.Contracts
{
    public interface IItemUpdateService
    {
        Task<Result> Update(object content, Guid itemId);
    }
}
