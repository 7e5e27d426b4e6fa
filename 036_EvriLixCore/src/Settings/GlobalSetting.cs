namespace EvriLix.Core.Settings
{
    /// <summary>
    /// One value of GlobalSettings.json that its readers take through Value; unset until the file
    /// gives it.
    /// </summary>
    public class GlobalSetting<T>
    {
        public T Value { get; set; }
    }
}
