/*
 * Tells whether a job's path ends in one of a fixed set of image extensions.
 */
using EvriLix.JobsModule.Models.Jobs;

namespace EvriLix.JobsModule.Helpers;

public static class JobsHelper
{
    private static readonly string[] IMAGE_EXTENSIONS =
    [
        ".bmp",
        ".gif",
        ".jpg",
        ".jpeg",
        ".png",
        ".heic",
    ];

    public static bool IsImageJob(Job job)
    {
        foreach (var extension in IMAGE_EXTENSIONS)
        {
            // The comparison ignores case, so a path ending in .JPG also counts.
            if (job.Path.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        
        return false;
    }
}
