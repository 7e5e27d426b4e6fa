/*
 * Converts any supported job, legacy or V4, into a JobInfo by picking the matching Mapper overload
 * from the job's runtime type.
 */
namespace EvriLix.JobsModule.Services.Observability;

using EvriLix.JobsModule.Helpers;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.JobsModule.Models.Jobs.V4;
using EvriLix.Shared.Data;

public static class JobInfoFactory
{
	public static JobInfo FromJob<TJob>(TJob job)
	{
		// Matching uses the object's runtime type, not TJob, so a job passed as object or as a
		// base type still maps. A type with no arm throws NotImplementedException. A null job
		// reaches the discard arm, where job.GetType() throws NullReferenceException instead.
		return job switch
		{
			UploadJob uploadJob => Mapper.ToJobInformation(uploadJob),
			RenameJob renameJob => Mapper.ToJobInformation(renameJob),
			DeleteJob deleteJob => Mapper.ToJobInformation(deleteJob),
			DownloadJob downloadJob => Mapper.ToJobInformation(downloadJob),
			CreateLockerJob createLockerJob => Mapper.ToJobInformation(createLockerJob),
			RenameLockerJob renameLockerJob => Mapper.ToJobInformation(renameLockerJob),
			DeleteLockerJob deleteLockerJob => Mapper.ToJobInformation(deleteLockerJob),
			UploadJobV4 uploadJobV4 => Mapper.ToJobInformation(uploadJobV4),
			UpdateJobV4 updateJobV4 => Mapper.ToJobInformation(updateJobV4),
			DeleteJobV4 deleteJobV4 => Mapper.ToJobInformation(deleteJobV4),
			DownloadJobV4 downloadJobV4 => Mapper.ToJobInformation(downloadJobV4),
			_ => throw new NotImplementedException($"Unknown job type: {job.GetType()}"),
		};
	}
}
