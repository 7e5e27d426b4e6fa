/*
 * Bindable notification button: label, command and highlight flag. Only IsBusy raises change
 * notification.
 */
using Caliburn.Micro;
using DevExpress.Mvvm;

namespace EvriLix.ShareUI.Models;

public class NotificationAction : PropertyChangedBase
{
    private bool _isBusy;
    public string Label { get; set; } = null!;
    public IDelegateCommand Action { get; set; } = null!;
    public bool IsHighlighted { get; set; }

    public bool IsBusy
    {
        get { return _isBusy; }
        set { Set(ref _isBusy, value); }
    }
}
