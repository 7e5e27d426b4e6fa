/*
 * Declares one async call that returns a dictionary from string keys to string arrays.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Core.Settings
{
    public interface IExtensionsCategoriesService
    {
        Task<IDictionary<string, string[]>> GetExtensionCategories();
    }
}
