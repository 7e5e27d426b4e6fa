/*
 * Turns a JobStatus into the pack URI of a status icon for WPF bindings. Completed, Failed and
 * Paused each have their own icon. Every other value, including null or a non-JobStatus object,
 * shows the loader icon. Converting back is not supported.
 */
using System.Globalization;
using System.Windows.Data;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

[ValueConversion(typeof(JobStatus), typeof(string))]
public class JobStatusToIconConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo? culture)
    {
        return value switch
        {
            JobStatus.Completed => "/EvriLix.Resources;Component/Resources/in_sync_icon.png",
            JobStatus.Failed => "/EvriLix.Resources;Component/Resources/failed_icon.png",
            JobStatus.Paused => "/EvriLix.Resources;Component/Resources/paused_icon.png",
            _ => "/EvriLix.Resources;Component/Resources/loader_icon_primary.png",
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo? culture)
    {
        throw new NotSupportedException();
    }
}
