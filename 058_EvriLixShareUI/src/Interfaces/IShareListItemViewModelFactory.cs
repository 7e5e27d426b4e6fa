/*
 * Creates, asynchronously, the list row view model for one share entry of a locker.
 */
using System.Threading.Tasks;
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;
using EvriLix.ShareUI.Abstract.ViewModels;

namespace EvriLix.ShareUI.Interfaces
{
    public interface IShareListItemViewModelFactory
    {
        Task<ShareListItemViewModel> Build(Locker locker, SharableItemData shareData);
    }
}
