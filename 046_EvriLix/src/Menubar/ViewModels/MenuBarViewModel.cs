using System;
using Caliburn.Micro;
using EvriLix.Core.UserSession;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Menubar.ViewModels {
  /// <summary>
  /// The header's user menu: the signed-in user's email and plan, read again whenever the user is
  /// set, refreshed or cleared.
  /// </summary>
  [AppScope(Scope.SingleInstance)]
  public class MenuBarViewModel : Screen {
    private readonly ICurrentUser _currentUser;

    public MenuBarViewModel(ICurrentUser currentUser) {
      _currentUser = currentUser;
      _currentUser.UserUpdated += OnUserUpdated;
    }

    public string UserEmail => _currentUser.User?.Email;

    public string PlanName => _currentUser.User?.UserPlan.ToString();

    private void OnUserUpdated(object sender, EventArgs e) {
      NotifyOfPropertyChange(nameof(UserEmail));
      NotifyOfPropertyChange(nameof(PlanName));
    }
  }
}
