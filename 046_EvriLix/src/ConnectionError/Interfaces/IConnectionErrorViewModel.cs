/*
 * Shows, hides and reports whether the connection error view is visible; show and hide are
 * asynchronous.
 */
using System.Threading.Tasks;

namespace EvriLix.ConnectionError.Interfaces;

public interface IConnectionErrorViewModel
{
  Task Show();

  bool IsShown();

  Task Hide();
}
