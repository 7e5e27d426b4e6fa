using System.Runtime.InteropServices;

namespace EvriLix.Application.InputSimulation {
  /// <summary>
  /// Sends simulated key events to the window that has the keyboard focus.
  /// </summary>
  public static class KeyboardSimulation
  {
    private const uint INPUT_KEYBOARD = 1;

    public static void SendKeyDown(KeyCode keyCode) => Send(keyCode, KeyEvent.KEYEVENTF_KEYDOWN);

    public static void SendKeyUp(KeyCode keyCode) => Send(keyCode, KeyEvent.KEYEVENTF_KEYUP);

    public static void SendKeyPress(KeyCode keyCode)
    {
      SendKeyDown(keyCode);
      SendKeyUp(keyCode);
    }

    private static void Send(KeyCode keyCode, KeyEvent keyEvent)
    {
      var inputs = new[]
      {
        new INPUT
        {
          Type = INPUT_KEYBOARD,
          Data = new MOUSEKEYBDHARDWAREINPUT { Keyboard = new KEYBDINPUT { KeyCode = (ushort)keyCode, Flags = (uint)keyEvent } }
        }
      };
      SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);
  }
}
