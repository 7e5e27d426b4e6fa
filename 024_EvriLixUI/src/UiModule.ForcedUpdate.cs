using Autofac;

namespace EvriLix.UI;

public partial class UiModule
{
}
