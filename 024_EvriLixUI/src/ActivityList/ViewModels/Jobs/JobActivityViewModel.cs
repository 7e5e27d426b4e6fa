/*
 * Base for every activity-list job view model. The constructor copies the job's id, creation time,
 * file name and status, and each subclass supplies Description. Known failure exceptions map to
 * translated labels, which subclasses try before their own generic failed text. Equality and
 * hashing come from the wrapped job.
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Data;

namespace EvriLix.UI.ActivityList.ViewModels.Jobs;

public abstract partial class JobActivityViewModel : ObservableObject, IDisposable, IEquatable<JobActivityViewModel>
{
    private readonly JobInfo _job;

    public Guid JobId { get; }
    public DateTime CreationTime { get; set; }
    public bool IsJobActive => this.JobStatus == Shared.Data.Enums.Jobs.JobStatus.Created;
    /// <summary>
    /// Read from the job on each access rather than copied at construction.
    /// </summary>
    public Exception? Failure => this._job.Failure;

    /// <summary>
    /// The toolkit generates a JobStatus property from this field. Setting it also raises change
    /// notifications for IsJobActive, Description and Failure, which all derive from the status.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsJobActive))]
    [NotifyPropertyChangedFor(nameof(Description))]
    [NotifyPropertyChangedFor(nameof(Failure))]
    private Shared.Data.Enums.Jobs.JobStatus _jobStatus;

    [ObservableProperty]
    private string _name;

    public abstract string Description { get; }

    protected JobActivityViewModel(JobInfo job)
    {
        this._job = job;
        this.JobId = job.Id;
        this.CreationTime = job.CreationTime;
        this.Name = Path.GetFileName(job.Path);
        this.JobStatus = job.Status;
    }

    /// <summary>
    /// Returns null when there is no failure or the exception type is not listed, so callers can
    /// choose their own fallback text.
    /// </summary>
    protected string? GetErrorDescription() => this.Failure switch
    {
        TreeUpdateExceededSizeException => Translations.TreeUpdateExceededSizeLabel,
        TreeUpdateExceededTimeoutException => Translations.TreeUpdateExceededTimeoutLabel,
        QuotaExceededExceptionV3 or QuotaExceededException => Translations.QuotaExceededLabel,
        ClockSkewException => Translations.DeviceTimeOutOfSyncHeader,
        DataReaderSizeExceededException => string.Format(CultureInfo.CurrentCulture, Translations.DataReaderSizeExceededLabel, 10L),
        _ => null
    };

    public bool Equals(JobActivityViewModel? other)
    {
        if (ReferenceEquals(null, other))
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return this._job.Equals(other._job);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // Requires the exact same runtime type before comparing the wrapped jobs.
        if (obj.GetType() != this.GetType())
        {
            return false;
        }

        return this.Equals((JobActivityViewModel)obj);
    }

    public override int GetHashCode() => this._job.GetHashCode();

    public override string ToString() => this.Name + ", " + this.Description;

    /// <summary>
    /// Does nothing here. Subclasses that subscribe to job streams override it and call it.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
