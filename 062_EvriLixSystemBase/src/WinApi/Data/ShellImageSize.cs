namespace EvriLix.SystemBase.WinApi.Data
{
    /// <summary>
    /// The shell's image sizes; each value is the side of the square image in pixels.
    /// </summary>
    public enum ShellImageSize
    {
        Small = 16,
        Medium = 48,
        Large = 96
    }
}
