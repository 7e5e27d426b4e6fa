/*
 * Contract for turning a job's description into an activity view model.
 */
using EvriLix.Shared.Data;
using EvriLix.UI.ActivityList.ViewModels.Jobs;

namespace EvriLix.UI.Contracts;

public interface IJobActivityViewModelFactory
{
    JobActivityViewModel Create(JobInfo jobInfo);
}
