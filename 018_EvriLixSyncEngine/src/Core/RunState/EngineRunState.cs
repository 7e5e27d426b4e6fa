namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// The engine's run verdict, folded from the closed <see cref="PauseReason"/> gates.
/// </summary>
internal readonly record struct EngineRunState(PauseReason Reasons)
{
	/// <summary>
	/// True only when no gate is closed.
	/// </summary>
	public bool ShouldRun => Reasons == PauseReason.None;

	/// <summary>
	/// Primary mode: host sleep outranks lost connectivity, which outranks any other pause.
	/// </summary>
	public OperatingMode Mode
		=> !ShouldRun
			? Reasons.HasFlag(PauseReason.Suspended)
				? OperatingMode.Sleeping
				: Reasons.HasFlag(PauseReason.AwaitingConnectivity)
					? OperatingMode.Offline
					: OperatingMode.Paused
			: OperatingMode.Running;
}
