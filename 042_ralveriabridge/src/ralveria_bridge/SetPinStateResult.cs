namespace ralveria_bridge
{
	/// <summary>
	/// The outcome of setting files' pin state.
	/// </summary>
	public class SetPinStateResult
	{
		public ErrorInfo Error { get; }

		public SetPinStateResult(ErrorInfo error)
		{
			Error = error;
		}
	}
}
