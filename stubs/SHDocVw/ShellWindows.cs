// Stand-in for the SHDocVw COM interop assembly (Microsoft Internet Controls; no registry serves it):
// the shell's list of open Explorer and browser windows, reached through its COM class, with the
// one call that the callers make on a window.
using System;
using System.Collections;

namespace SHDocVw;

/// <summary>
/// The open shell windows, enumerated as <see cref="InternetExplorer"/>.
/// </summary>
public class ShellWindows : IEnumerable
{
    private static readonly Guid ShellWindowsClsid = new Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39");

    private readonly dynamic _windows = Activator.CreateInstance(Type.GetTypeFromCLSID(ShellWindowsClsid, true));

    public IEnumerator GetEnumerator()
    {
        int count = _windows.Count;
        for (int i = 0; i < count; i++)
        {
            object window = _windows.Item(i);
            if (window != null)
            {
                yield return new InternetExplorer(window);
            }
        }
    }
}

/// <summary>
/// One shell window.
/// </summary>
public class InternetExplorer
{
    private readonly dynamic _window;

    internal InternetExplorer(object window)
    {
        _window = window;
    }

    public void Refresh() => _window.Refresh();
}
