using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.UserSession;
using EvriLix.Shell;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Menubar.ViewModels {
  /// <summary>
  /// The header's user menu: the signed-in user's email and plan, read again whenever the user is
  /// set, refreshed or cleared; settings, about and log out. The header bar, which holds this menu,
  /// shows about and logs out.
  /// </summary>
  [AppScope(Scope.SingleInstance)]
  public class MenuBarViewModel : Screen {
    private readonly ICurrentUser _currentUser;
    private readonly IEventAggregator _eventAggregator;
    private readonly Lazy<HeaderBarViewModel> _headerBar;

    public MenuBarViewModel(ICurrentUser currentUser, IEventAggregator eventAggregator, Lazy<HeaderBarViewModel> headerBar) {
      _currentUser = currentUser;
      _eventAggregator = eventAggregator;
      _headerBar = headerBar;
      _currentUser.UserUpdated += OnUserUpdated;
    }

    public string UserEmail => _currentUser.User?.Email;

    public string PlanName => _currentUser.User?.UserPlan.ToString();

    public Task ShowSettings() => _eventAggregator.PublishOnUIThreadAsync(new ShowSettingsMessage());

    public Task ShowAbout() => _headerBar.Value.ShowAbout();

    public Task LogOut() => _headerBar.Value.LogOut();

    private void OnUserUpdated(object sender, EventArgs e) {
      NotifyOfPropertyChange(nameof(UserEmail));
      NotifyOfPropertyChange(nameof(PlanName));
    }
  }
}
