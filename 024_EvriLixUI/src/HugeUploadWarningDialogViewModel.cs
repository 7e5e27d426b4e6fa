/*
 * Builds the huge-upload warning body once by formatting the localized template with the given
 * count.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Resources;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class HugeUploadWarningDialogViewModel : BaseViewModel
{
    [ObservableProperty]
    private string _warningBody;

    public HugeUploadWarningDialogViewModel(int lockerCount)
    {
        _warningBody = string.Format(Translations.HugeUploadWarningBody, lockerCount);
    }
}
