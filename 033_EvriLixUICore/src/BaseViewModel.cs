/*
 * Common base class for view models, taking property-change notification from the MVVM toolkit's
 * ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvriLix.UI.Core;

public class BaseViewModel : ObservableObject
{
}
