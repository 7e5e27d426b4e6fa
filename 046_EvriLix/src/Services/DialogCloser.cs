using System;
using System.Runtime.InteropServices;
using EvriLix.Application.InputSimulation;
using EvriLix.SystemBase.WinApi;

namespace EvriLix.Services
{
    /// <summary>
    /// Closes the app's dialog that has the keyboard focus (such as the open file dialog) by
    /// pressing Escape; a window of another process in the foreground is left alone.
    /// </summary>
    public static class DialogCloser
    {
        private const uint INPUT_KEYBOARD = 1;
        private const ushort VK_ESCAPE = 0x1B;

        public static void CloseDialog()
        {
            NativeMethods.GetWindowThreadProcessId(NativeMethods.GetForegroundWindow(), out var processId);
            if (processId != Environment.ProcessId)
            {
                return;
            }

            var inputs = new[] { KeyInput(KeyEvent.KEYEVENTF_KEYDOWN), KeyInput(KeyEvent.KEYEVENTF_KEYUP) };
            SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
        }

        private static INPUT KeyInput(KeyEvent keyEvent) => new INPUT
        {
            Type = INPUT_KEYBOARD,
            Data = new MOUSEKEYBDHARDWAREINPUT { Keyboard = new KEYBDINPUT { KeyCode = VK_ESCAPE, Flags = (uint)keyEvent } }
        };

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);
    }
}
