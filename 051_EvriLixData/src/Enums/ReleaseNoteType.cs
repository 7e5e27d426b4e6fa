namespace EvriLix.Data.Enums
{
	/// <summary>
	/// Other is 0, the default for an unknown kind.
	/// </summary>
	public enum ReleaseNoteType
	{
		Other,
		New,
		Improved,
		Fixed,
		// The names that the release notes' text and 046's ReleaseNoteViewModel use.
		Feature = New,
		Fix = Fixed
	}
}
