/*
 * Win32 KEYEVENTF keyboard-input flag values; key-down is the zero value.
 */
namespace EvriLix.Application.InputSimulation {
  internal enum KeyEvent : uint
  {
    KEYEVENTF_KEYDOWN = 0,
    KEYEVENTF_EXTENDEDKEY = 1,
    KEYEVENTF_KEYUP = 2,
    KEYEVENTF_SCANCODE = 8,
    KEYEVENTF_UNICODE = 4,
  };
}
