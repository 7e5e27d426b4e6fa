/*
 * Empty view model that gives the update-in-progress screen a distinct type.
 */
using EvriLix.UI.Core;

namespace EvriLix.UI;

public class ForcedUpdateInProgressViewModel
    : BaseViewModel;
