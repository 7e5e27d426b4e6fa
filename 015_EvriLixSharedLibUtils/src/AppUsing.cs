/*
 * Declares combinable bit flags, each value occupying its own distinct bit.
 */
using System;

namespace EvriLix.SharedLib.Utils {
	[Flags]
	public enum AppUsing {
		Both = 1,
		Client = 2,
		Tray = 4
	}
}
