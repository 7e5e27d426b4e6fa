/*
 * Defines three message severities and extension methods that map each one to the matching
 * WinForms tray balloon icon and message box icon.
 */
using System.Windows.Forms;

namespace EvriLix.SysTray.Enums
{
	public enum MessageEnum
	{
		Info,
		Warning,
		Error
	}

	public static class MessageEnumExtensions
	{
		public static ToolTipIcon GetToolTipIcon(this MessageEnum value)
		{
			switch (value)
			{
				case MessageEnum.Error:
					return ToolTipIcon.Error;
				case MessageEnum.Info:
					return ToolTipIcon.Info;
				case MessageEnum.Warning:
					return ToolTipIcon.Warning;
				// Any value outside the three named members, such as a cast integer, gets no icon.
				default:
					return ToolTipIcon.None;
			}
		}

		public static MessageBoxIcon GetMessageBoxIcon(this MessageEnum value)
		{
			switch (value)
			{
				case MessageEnum.Error:
					return MessageBoxIcon.Hand;
				case MessageEnum.Info:
					return MessageBoxIcon.Asterisk;
				case MessageEnum.Warning:
					return MessageBoxIcon.Exclamation;
				// Here too, an unnamed value falls back to no icon.
				default:
					return MessageBoxIcon.None;
			}
		}
	}
}
