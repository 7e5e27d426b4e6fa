namespace EvriLix.Data.Enums;

/// <summary>
/// None is 0, so an unset status reads as None rather than any running state.
/// </summary>
public enum FileSystemOperationStatus
{
	None,
	Waiting,
	Discovery,
	Execution,
	Completed,
	Cancelled,
	Failed,
	Preparing,
	InProgress,
	Processing,

	// The name that 046's progress dialogs read for the discovery phase, which the operations report as Preparing.
	CalculationStarted = Preparing
}
