/*
 * Base for the job rows in the activity list. It copies the id, creation time, file name and
 * status from a JobInfo at construction and reads the failure from that job on each access.
 * Subclasses supply the status text. Equality and hashing go through the wrapped JobInfo, so rows
 * for equal jobs compare equal.
 */
using System;
using System.Globalization;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Resources;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public abstract partial class JobActivityViewModel : ObservableObject, IDisposable, IEquatable<JobActivityViewModel>
{
    private readonly JobInfo _job;

    protected JobActivityViewModel(
        JobInfo job)
    {
        _job = job;
        JobId = job.Id;
        CreationTime = job.CreationTime;
        // Only the last path segment is shown, so a path ending in docs/report.pdf displays
        // report.pdf.
        Name = Path.GetFileName(job.Path);
        JobStatus = job.Status;
    }

    /// <summary>
    /// Status is a snapshot taken at construction. Setting it also raises change notifications for
    /// IsJobActive, Description and Failure, so dependent bindings refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsJobActive))]
    [NotifyPropertyChangedFor(nameof(Description))]
    [NotifyPropertyChangedFor(nameof(Failure))]
    private JobStatus _jobStatus;

    [ObservableProperty]
    private string _name;

    public Guid JobId { get; }

    public DateTime CreationTime { get; set; }

    public bool IsJobActive => JobStatus == JobStatus.InProgress;

    public Exception? Failure => _job.Failure;

    public abstract string Description { get; }

    /// <summary>
    /// Maps known failure exceptions to localized messages and returns null for any other failure
    /// or for none, which lets each subclass fall back to its own generic failure text. The
    /// size-exceeded message is formatted with a fixed value of 10.
    /// </summary>
    protected string? GetErrorDescription()
    {
        return Failure switch
        {
            TreeUpdateExceededSizeException => Translations.TreeUpdateExceededSizeLabel,
            TreeUpdateExceededTimeoutException => Translations.TreeUpdateExceededTimeoutLabel,
            QuotaExceededExceptionV3 => Translations.QuotaExceededLabel,
            QuotaExceededException => Translations.QuotaExceededLabel,
            ClockSkewException => Translations.DeviceTimeOutOfSyncHeader,
            NameTooLongException => Translations.NameTooLongLabel,
            DataReaderSizeExceededException => string.Format(CultureInfo.CurrentCulture, Translations.DataReaderSizeExceededLabel, 10L),
            _ => null,
        };
    }

    public bool Equals(JobActivityViewModel? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return _job.Equals(other._job);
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

        // Unlike the typed overload, this one also requires the same runtime type, so here rows of
        // different subclasses that wrap equal jobs are unequal.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((JobActivityViewModel)obj);
    }

    public override int GetHashCode()
    {
        // Stays consistent with Equals, which compares the wrapped jobs.
        return _job.GetHashCode();
    }

    public override string ToString()
    {
        return $"{Name}, {Description}";
    }

    /// <summary>
    /// Does nothing here. Rows that hold subscriptions override it, and the activity list disposes
    /// old rows before rebuilding them.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
