/*
 * Lets the user pick an operation and an error code, then arms RalveRiaErrorInjection to throw a
 * matching exception on the next Count calls of that operation. Each firing published on
 * RalveRiaErrorInjection.Fired is moved onto the dispatcher time provider and added to the top of
 * a log capped at 50 entries. The option lists are fixed, and both selections start on their first
 * items. Status reports the outcome of each command.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;

namespace EvriLix.UI.DebugHelpers.ViewModels;

/// <summary>
/// Pairs an operation value with the label shown in the operation picker.
/// </summary>
public record RalveRiaOperationOption(RalveRiaInjectedOperation Kind, string DisplayName);
public record RalveRiaErrorCodeOption(RalveRiaErrorCode Code, string DisplayName);

public partial class FaultInjectionViewModel : BaseViewModel
{
    /// <summary>
    /// Upper bound on FiredEntries; once it is exceeded, the oldest entries are trimmed from the
    /// bottom.
    /// </summary>
    private const int MaxFiredEntries = 50;

    [ObservableProperty] private RalveRiaOperationOption _selectedOperation;
    [ObservableProperty] private RalveRiaErrorCodeOption _selectedErrorCode;
    [ObservableProperty] private int _count = 1;
    [ObservableProperty] private string _status = "Ready.";

    public ObservableCollection<RalveRiaOperationOption> Operations { get; } = new()
    {
        new(RalveRiaInjectedOperation.AddNode,      "AddNode (upload new file)"),
        new(RalveRiaInjectedOperation.UpdateNode,   "UpdateNode (re-upload modified file)"),
        new(RalveRiaInjectedOperation.DeleteNode,   "DeleteNode (remote delete)"),
        new(RalveRiaInjectedOperation.DownloadContent, "DownloadContent"),
    };

    public ObservableCollection<RalveRiaErrorCodeOption> ErrorCodes { get; } = new()
    {
        new(RalveRiaErrorCode.ServiceTemporarilyUnavailable, "service_temporarily_unavailable (S3 SlowDown)"),
        new(RalveRiaErrorCode.ConnectionFailure,             "connection_failure (network)"),
        new(RalveRiaErrorCode.Timeout,                       "timeout"),
        new(RalveRiaErrorCode.InternalError,                 "internal_error"),
        new(RalveRiaErrorCode.QuotaExceeded,                 "quota_exceeded"),
        new(RalveRiaErrorCode.DataReaderSizeExceeded,        "data_reader_size_exceeded (file > 64 GiB)"),
        new(RalveRiaErrorCode.NameConflict,                  "name_conflict"),
        new(RalveRiaErrorCode.ChecksumMismatch,              "checksum_mismatch"),
        new(RalveRiaErrorCode.UnsynchronizedLocalState,      "unsynchronized_local_state"),
        new(RalveRiaErrorCode.UnreachableAncestor,           "unreachable_ancestor"),
    };

    public ObservableCollection<string> FiredEntries { get; } = new();

    public FaultInjectionViewModel(ITimeProvidersSource timeProvidersSource)
    {
        // The backing fields are set directly so neither selection is null, because Arm
        // dereferences both without checking.
        _selectedOperation = Operations[0];
        _selectedErrorCode = ErrorCodes[0];

        // ObserveOn hands each event to the dispatcher provider before OnInjectionFired changes
        // the bound collection.
        RalveRiaErrorInjection.Fired.ObserveOn(timeProvidersSource.Dispatcher).Subscribe(OnInjectionFired);
    }

    private void OnInjectionFired(RalveRiaInjectionEvent evt)
    {
        // The timestamp uses wall-clock DateTime.Now, not the injected time provider. The
        // operation name is left-aligned in 15 characters so the columns line up, and the error is
        // shown by its runtime type name.
        var entry = $"{DateTime.Now:HH:mm:ss.fff}  {evt.Operation,-15} → {evt.Error.GetType().Name}  (remaining: {evt.RemainingCount})";
        // The newest entry goes first, so the loop removes from the end, which drops the oldest
        // entries until at most 50 remain.
        FiredEntries.Insert(0, entry);
        while (FiredEntries.Count > MaxFiredEntries)
            FiredEntries.RemoveAt(FiredEntries.Count - 1);
    }

    [RelayCommand]
    private void Arm()
    {
        // A count of zero or less is rejected before any exception is built, and no injection
        // changes.
        if (Count < 1) { Status = "Count must be ≥ 1."; return; }

        // A single exception object is built and handed over together with the count.
        var exception = BuildException(SelectedErrorCode.Code);

        // Each operation kind is routed to its own Inject method with the same exception and
        // count.
        switch (SelectedOperation.Kind)
        {
            case RalveRiaInjectedOperation.AddNode:
                RalveRiaErrorInjection.InjectAddNode(exception, Count);
                break;
            case RalveRiaInjectedOperation.UpdateNode:
                RalveRiaErrorInjection.InjectUpdateNode(exception, Count);
                break;
            case RalveRiaInjectedOperation.DeleteNode:
                RalveRiaErrorInjection.InjectDeleteNode(exception, Count);
                break;
            case RalveRiaInjectedOperation.DownloadContent:
                RalveRiaErrorInjection.InjectDownloadContent(exception, Count);
                break;
        }

        // For example, count 3, DeleteNode and Timeout give "Armed: next 3 DeleteNode call(s) will
        // throw Timeout."
        Status = $"Armed: next {Count} {SelectedOperation.Kind} call(s) will throw {SelectedErrorCode.Code}.";
    }

    [RelayCommand]
    private void ResetAll()
    {
        // Clears armed injections through RalveRiaErrorInjection, whatever operation is selected
        // here; the fired log is kept.
        RalveRiaErrorInjection.ResetAll();
        Status = "All injections cleared.";
    }

    [RelayCommand]
    private void ClearLog() => FiredEntries.Clear();

    /// <summary>
    /// Every message carries a "[debug-injected]" prefix so injected failures can be told apart
    /// from real ones. All ten listed codes have their own arm, and any other code falls back to an
    /// InternalErrorException whose message names the code.
    /// </summary>
    private static RalveRiaException BuildException(RalveRiaErrorCode code) => code switch
    {
        RalveRiaErrorCode.InternalError               => new InternalErrorException("[debug-injected] internal error"),
        RalveRiaErrorCode.ConnectionFailure           => new ConnectionFailureException("[debug-injected] connection failure"),
        RalveRiaErrorCode.Timeout                     => new RalveRiaTimeoutException("[debug-injected] timeout"),
        RalveRiaErrorCode.QuotaExceeded               => new QuotaExceededException("[debug-injected] quota exceeded"),
        RalveRiaErrorCode.NameConflict                => new NameConflictException("[debug-injected] name conflict"),
        RalveRiaErrorCode.DataReaderSizeExceeded      => new DataReaderSizeExceededException("[debug-injected] file too big (>64 GiB)"),
        RalveRiaErrorCode.ChecksumMismatch            => new ChecksumMismatchException("[debug-injected] checksum mismatch"),
        RalveRiaErrorCode.UnsynchronizedLocalState    => new UnsynchronizedLocalStateException("[debug-injected] unsynchronized local state"),
        RalveRiaErrorCode.UnreachableAncestor         => new UnreachableAncestorException("[debug-injected] unreachable ancestor"),
        RalveRiaErrorCode.ServiceTemporarilyUnavailable => new ServiceTemporarilyUnavailableException("[debug-injected] service temporarily unavailable"),
        _                                           => new InternalErrorException($"[debug-injected] {code}"),
    };
}
