/*
 * Joins a relative path onto one of three base directories taken from AppPathHelper constants.
 * Path.Combine returns an absolute path argument unchanged, ignoring the base.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Helpers;
using System.IO;

namespace EvriLix.Shared {
	public class AppPathResolver: IAppPathResolver {
		public string GetPathRelativeToVersionFolder(string path) {
			return Path.Combine(
				AppPathHelper.VERSION_PATH,
				path);
		}

		public string GetPathRelativeToExecutableLocation(string path) {
			return Path.Combine(
				AppPathHelper.EXECUTABLE_PATH,
				path);
		}

		public string GetPathRelativeToWrapperPath(string path) {
			return Path.Combine(
				AppPathHelper.WRAPPER_PATH,
				path);
		}
	}
}
