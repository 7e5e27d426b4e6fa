/*
 * Picks a data template for role options: the custom-icon template only when the item has an icon
 * resource key, otherwise the default.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI;

public class RoleOptionTemplateSelector : DataTemplateSelector
{
    public DataTemplate? DefaultTemplate { get; set; }
    public DataTemplate? CustomIconTemplate { get; set; }

    public override DataTemplate? SelectTemplate(object item, DependencyObject container)
    {
        if (item is not RoleOptionViewModel roleOptionViewModel)
        {
            return DefaultTemplate;
        }

        if (roleOptionViewModel.CustomIconResourceKey is null)
        {
            return DefaultTemplate;
        }

        // If no custom-icon template was set, the default is used. The result is null when neither
        // is set.
        return CustomIconTemplate ?? DefaultTemplate;
    }
}
