/*
 * Flags for kinds of file-system change, with one bit per kind so they can be combined into a
 * mask.
 */
using System;
namespace EvriLix.Data.Enums
{
	[Flags]
	public enum FileSystemChangeType
	{
		Created = 1,
		Deleted = 2,
		Changed = 4,
		Renamed = 8,
		Moved = 16,
		/// <summary>
		/// 31 = 1+2+4+8+16, so every listed kind's bit is set.
		/// </summary>
		All = 31
	}
}
