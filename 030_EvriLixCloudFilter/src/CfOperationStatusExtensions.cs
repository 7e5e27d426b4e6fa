/*
 * Converts a CfOperationStatus to an NTSTATUS by reusing its integer value unchanged.
 */
using EvriLix.Shared.Data;
using Windows.Win32.Foundation;

namespace EvriLix.CloudFilter;

internal static class CfOperationStatusExtensions
{
	internal static NTSTATUS ToNtStatus(this CfOperationStatus operationStatus)
	{
		return new NTSTATUS((int)operationStatus);
	}
}
