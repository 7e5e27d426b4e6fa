/*
 * A handler reports which action labels it accepts, then handles the toast's argument dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvriLix.Shared.Contracts;

public interface IWindowsToastHandler
{
    bool CanHandle(string actionLabel);

    Task Handle(IReadOnlyDictionary<string, string> args);
}
