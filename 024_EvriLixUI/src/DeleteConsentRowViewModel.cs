/*
 * Wraps one held delete as a checkable row, copying its fields at construction. The dialog watches
 * IsChecked changes. WhenText maps the absence kind to localized text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.UI;

public partial class DeleteConsentRowViewModel : ObservableObject
{
    [ObservableProperty]
    private bool _isChecked;

    public DeleteConsentRowViewModel(HeldDelete held)
    {
        Id = held.Id;
        FileId = held.FileId;
        Name = held.Name;
        IsDirectory = held.IsDirectory;
        Absence = held.Absence;
    }

    public Guid Id { get; }

    public FileId FileId { get; }

    public string Name { get; }

    public bool IsDirectory { get; }

    public ReplicaAbsence Absence { get; }

    /// <summary>
    /// Any absence value other than the two listed falls back to the missing text.
    /// </summary>
    public string WhenText => Absence switch
    {
        ReplicaAbsence.RecycleBin => Translations.DeleteConsentItemInRecycleBinText,
        ReplicaAbsence.RemovedFromTemporaryLocation => Translations.DeleteConsentItemMovedOutText,
        _ => Translations.DeleteConsentItemMissingText,
    };
}
