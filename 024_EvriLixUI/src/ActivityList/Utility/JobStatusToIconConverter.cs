/*
 * One-way WPF converter from a job status to the resource path of its icon. Finished, Paused and
 * Failed each have their own image. Every other status, and any value that is not a JobStatus,
 * shows the loader icon.
 */
using System.Globalization;
using System.Windows.Data;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.Utility;

[ValueConversion(typeof(JobStatus), typeof(string))]
public class JobStatusToIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is JobStatus status)
        {
            return status switch
            {
                JobStatus.Finished => "/EvriLix.Resources;Component/Resources/in_sync_icon.png",
                JobStatus.Paused => "/EvriLix.Resources;Component/Resources/paused_icon.png",
                JobStatus.Failed => "/EvriLix.Resources;Component/Resources/failed_icon.png",
                _ => "/EvriLix.Resources;Component/Resources/loader_icon_primary.png"
            };
        }

        return "/EvriLix.Resources;Component/Resources/loader_icon_primary.png";
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        CultureInfo culture)
    {
        // Only status-to-icon conversion exists, so bindings using this converter must be one-way.
        throw new NotSupportedException();
    }
}
