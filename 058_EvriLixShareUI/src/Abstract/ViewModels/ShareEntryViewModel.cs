/*
 * Abstract bindable base for one entry typed into a share input. Subclasses implement
 * ValidateEntry and set ValidationType. ShareReceiver, IsValidating and ErrorMessage raise change
 * notifications, and a null ErrorMessage means no error is shown.
 */
using Caliburn.Micro;
using EvriLix.Data.Enums;
using EvriLix.ShareUI.Models;
using System.Threading.Tasks;

namespace EvriLix.ShareUI.Abstract.ViewModels;

public abstract class ShareEntryViewModel : PropertyChangedBase
{
    private string _shareReceiver = null!;
    private bool _isValidating;
    private ShareItemErrorMessage? _errorMessage;
    public abstract Task ValidateEntry();

    public ShareItemErrorMessage? ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }
    public string ShareReceiver { get => _shareReceiver; set => Set(ref _shareReceiver, value); }
    public bool IsValidating { get => _isValidating; set => Set(ref _isValidating, value); }
    public ShareValidationType ValidationType { get; protected set; }
}
