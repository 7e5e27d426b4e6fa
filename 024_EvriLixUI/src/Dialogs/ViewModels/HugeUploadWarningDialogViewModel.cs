/*
 * Builds a large-upload warning dialog's body text by putting a locker count into a translated
 * format string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.UI.Core;

namespace EvriLix.UI.Dialogs.ViewModels;

public partial class HugeUploadWarningDialogViewModel : BaseViewModel
{
    [ObservableProperty]
    private string _warningBody;

    public HugeUploadWarningDialogViewModel(int lockerCount)
    {
        _warningBody = string.Format(Translations.HugeUploadWarningBody, lockerCount);
    }
}
