using EvriLix.UI.Core;

namespace EvriLix.UI;

/// <summary>
/// The view model of the account tab's quota panel (UserQuotaInfoView); UiModule holds one for the whole app.
/// </summary>
public class UserQuotaInfoViewModel : BaseViewModel
{
}
