/*
 * Describes the LockerVersionMigration feature toggle, which is off by default; its AppScope mark
 * makes the container scan register it once under its interfaces.
 */
using EvriLix.Data.Features;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Features
{
	[AppScope(
		scope: Scope.SingleInstance,
		registerAsInterface: true,
		app: AppUsing.SysTray
	)]
	public class LockerVersionMigrationFeature : ILockerVersionMigrationFeature
	{
		private const string FEATURE_STRING = "LockerVersionMigration";
		public string FeatureString => FEATURE_STRING;
		public bool DefaultValue => false;
	}
}
