/*
 * Sorts jobs for a list. When neither job is in progress, they are ordered newest first by
 * CreationTime. Otherwise, jobs that report current progress come before those that don't, with
 * higher progress first. When neither reports progress, they are ordered newest first again.
 */
using System.Collections;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public class JobInfoComparer : IComparer, IComparer<JobInfo>
{
    public int Compare(object? x, object? y)
    {
        return Compare(x as JobInfo, y as JobInfo);
    }

    public int Compare(JobInfo? x, JobInfo? y)
    {
        if (x == y)
        {
            return 0;
        }

        if (x is null)
        {
            return 1;
        }

        if (y is null)
        {
            return 1;
        }

        if (x.Status != JobStatus.InProgress && y.Status != JobStatus.InProgress)
        {
            // Negating CompareTo reverses the order. For example, a job created at 10:00 compared
            // with one created at 09:00 gives 1, which becomes -1, so the later job sorts first.
            return -x.CreationTime.CompareTo(y.CreationTime);
        }

        if (x is IJobInfoWithCurrentProgress xProgress && y is IJobInfoWithCurrentProgress yProgress)
        {
            return -xProgress.CurrentProgress.CompareTo(yProgress.CurrentProgress);
        }

        if (x is not IJobInfoWithCurrentProgress && y is IJobInfoWithCurrentProgress)
        {
            return 1;
        }

        if (x is IJobInfoWithCurrentProgress && y is not IJobInfoWithCurrentProgress)
        {
            return -1;
        }

        return -x.CreationTime.CompareTo(y.CreationTime);
    }
}
