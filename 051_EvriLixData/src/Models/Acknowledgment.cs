namespace EvriLix.Data.Models
{
    /// <summary>
    /// An entry of the about dialog's acknowledgments (the embedded acknowledgments JSON): its title,
    /// and the app version from which it is shown (blank: every version).
    /// </summary>
    public class Acknowledgment
    {
        public string Title { get; set; }
        public string Version { get; set; }
    }
}
