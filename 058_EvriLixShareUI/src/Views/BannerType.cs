/*
 * Visual categories a banner can take in the share views.
 */
namespace EvriLix.ShareUI.Views
{
    public enum BannerType
    {
        Warning,
        Info,
        Attention
    }
}
