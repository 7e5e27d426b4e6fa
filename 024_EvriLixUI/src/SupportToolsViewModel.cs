using EvriLix.UI.Core;

namespace EvriLix.UI;

/// <summary>
/// The view model of the support tools window (SupportToolsView) that the version bar opens.
/// </summary>
public class SupportToolsViewModel : BaseViewModel
{
}
