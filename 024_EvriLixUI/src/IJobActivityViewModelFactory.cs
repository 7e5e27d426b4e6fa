/*
 * Contract for building a job activity view model from a job's info.
 */
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public interface IJobActivityViewModelFactory
{
    JobActivityViewModel Create(JobInfo jobInfo);
}
