/*
 * A view model with no state or commands of its own beyond BaseViewModel.
 */
using EvriLix.UI.Core;

namespace EvriLix.UI.ForcedUpdate.ViewModels;

public class ForcedUpdateInProgressViewModel : BaseViewModel
{
    
}
