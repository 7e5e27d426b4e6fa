using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    /// <summary>
    /// Abstraction meant for bringing existing main window over other applications on Windows OS.
    ///
    /// Microsoft makes it as hard as possible to just do it in some reliable way to mitigate
    /// some annoying behaviour, but honestly in our case we're not performing any malicious actions
    /// it's just about making user's life easier by saving some steps so we're going to do
    /// things like a specific dance with Alt.
    /// 
    /// A lot of 3rd-party software do the same so we're feeling comfortable doing it.
    /// 
    /// On Windows to properly bring particular window on top of others from another process
    /// - two conditions should be met
    /// - the window process should have right to steal user's focus - "foreground locktime"
    /// - the window should be actually attached to current input and the OS even forces it on window moving
    /// 
    /// User Interface Privilege Isolation https://en.wikipedia.org/wiki/User_Interface_Privilege_Isolation
    /// UIPI is a security feature to prevent non-administrative applications from sending
    /// Windows messages to higher integrity applications in a desktop (as opposed to a store)
    /// environments that are running with high integrity, and applications that are running
    /// within an elevated process that is running with high integrity to wait for inputs
    /// from accessibility applications running with low integrity.
    /// https://docs.microsoft.com/en-gb/windows/desktop/uxguide/winenv-integrity
    /// 
    /// For our case quite abstractly - we use send/post messages to manipulate
    /// the window so gotten messages should trigger particular behaviour.
    /// 
    /// While we strongly recommend against Microsoft way of using WinAPI = it's hard to manipulate
    /// and it can cause annoying side effects it's used by literally everyone in the Windows
    /// software world.
    /// 
    /// All of the names should be written precisely and they are case-sensitive.
    /// </summary>
    public interface IWindowsHelperService
    {
        /// <summary>
        /// Hacky method that should help in bringing specified window on top.
        /// Read the class description why Microsoft makes it that hard.
        ///
        /// Implementation should perform a LOT of attempts and avoid any side effects like
        /// adding max/min buttons to users window or blinking taskbar. Tests are highly recommended.
        /// </summary>
        /// <param name="className">Window Class name</param>
        /// <param name="windowName">Window Name. If null or empty name will not be considered</param>
        /// <param name="processFullPath">Full path of a process that owns window with specified className</param>
        /// <param name="cancellationToken">Use with a timeout, trust us on this</param>
        Task BringWindowOnTopRepeated(string className, string windowName, string processFullPath, CancellationToken cancellationToken);

        /// <summary>
        /// Perform a hardcore with WinApi .... do not ask what it does actually, it just works sometimes.
        /// </summary>
        void RefreshWindowsExplorer();

        /// <summary>
        /// Get a windows owner process full path for provided window handle.
        /// <a href="https://stackoverflow.com/questions/4899432/find-the-process-that-owns-a-window-in-windows-7-x64">Explanation</a>
        /// </summary>
        string GetWindowOwnerProcessFullPath(nint windowHandle);

        /// <summary>
        /// <a href="https://stackoverflow.com/a/2898780/3119415">Reference</a>
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        void BringWindowTopMost(nint hWnd);
    }
}
