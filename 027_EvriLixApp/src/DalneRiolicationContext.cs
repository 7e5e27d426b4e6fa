/*
 * Disposal half of the application context: explicit disposal closes the main window before the
 * base context disposes.
 */
using System.Windows.Forms;
using Autofac;
using EvriLix.Shared.Contracts;

namespace EvriLix.App;

public partial class DalneRiolicationContext : ApplicationContext
{
    private readonly IMainWindowService _mainWindowService;

    protected override void Dispose(
        bool disposing)
    {
        if (disposing)
        {
            _mainWindowService.CloseWindow();
        }

        base.Dispose(disposing);
    }
}
