using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.LeftSideBar;
using EvriLix.Data.Client.Contracts.MenuItems;

namespace EvriLix.UIControls.ViewModels.LeftSideBar
{
    /// <summary>
    /// Base of a locker's context menu entries. The locker list item that shows the menu sets itself as Owner,
    /// and calls OnLockerUpdate again each time its locker is updated.
    /// </summary>
    public abstract class LockerListMenuItemViewModel : Screen, IMenuItem
    {
        private ILockerListItemViewModel _owner;
        private bool _isVisible;
        private bool _isEnabled;
        private bool _isChecked;
        private bool _isCheckable;
        private ImageSource _icon;

        protected LockerListMenuItemViewModel(IMainAppLockerManager lockerManager)
        {
            LockerManager = lockerManager;
        }

        protected IMainAppLockerManager LockerManager { get; }

        public ILockerListItemViewModel Owner
        {
            get => _owner;
            set
            {
                _owner = value;
                OnLockerUpdate();
            }
        }

        public BindableCollection<IMenuItem> Children { get; } = new BindableCollection<IMenuItem>();

        public abstract int OrderNo { get; }

        public abstract string Header { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => Set(ref _isEnabled, value);
        }

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }

        public bool IsCheckable
        {
            get => _isCheckable;
            set => Set(ref _isCheckable, value);
        }

        public virtual string AutomationId => null;

        public ImageSource Icon
        {
            get => _icon;
            set => Set(ref _icon, value);
        }

        public abstract Task OnClickCommand();

        protected abstract void OnLockerUpdate();

        internal void OnOwnerLockerUpdated()
        {
            OnLockerUpdate();
        }
    }
}
