/*
 * Classifies a job as an image when its path ends, ignoring case, in one of the listed extensions,
 * so "a.JPG" matches and "a.jpgx" does not.
 */
namespace EvriLix.JobsModule;

public static class JobsHelper
{
    static readonly string[] IMAGE_EXTENSIONS = new[] { ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".heic" };

    public static bool IsImageJob(Job job) {
        foreach (string ext in IMAGE_EXTENSIONS)
            if (job.Path.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                return true;

        return false;
    }
}
