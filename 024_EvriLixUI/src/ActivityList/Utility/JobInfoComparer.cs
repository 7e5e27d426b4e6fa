/*
 * Orders jobs for the activity list. When neither job is in the Created state, the newer job comes
 * first. When either one is Created, jobs that report progress go ahead of those that do not, and
 * the one with higher progress leads.
 */
using System.Collections;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Interfaces;

namespace EvriLix.UI.ActivityList.Utility;

public class JobInfoComparer : IComparer, IComparer<JobInfo>
{
    public int Compare(object? x, object? y)
    {
        // Arguments that are not JobInfo become null and then go through the null checks below.
        return this.Compare(x as JobInfo, y as JobInfo);
    }

    public int Compare(JobInfo? x, JobInfo? y)
    {
        if (ReferenceEquals(x, y))
        {
            return 0;
        }

        if (ReferenceEquals(null, x))
        {
            return 1;
        }

        if (ReferenceEquals(null, y))
        {
            return 1;
        }

        if (x.Status != JobStatus.Created && y.Status != JobStatus.Created)
        {
            // Negating puts later creation times first: creation times 5 and 7 give CompareTo -1,
            // negated to 1, so y comes first.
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
