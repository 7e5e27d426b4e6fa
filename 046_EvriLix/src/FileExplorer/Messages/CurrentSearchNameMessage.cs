/*
 * Carries the name CommandBarViewModel formats into its search box watermark.
 */
namespace EvriLix.FileExplorer.Messages
{
    public class CurrentSearchNameMessage
    {
        public string Name { get; set; }

        public CurrentSearchNameMessage(string name)
        {
            Name = name;
        }
    }
}
