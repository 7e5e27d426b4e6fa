/*
 * Validates a map from string keys to lists of ShareValidation and returns one Result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts
{
    public interface IShareEmailValidator
    {
        Task<Result> Validate(Dictionary<string, List<ShareValidation>> validationMap);
    }
}
