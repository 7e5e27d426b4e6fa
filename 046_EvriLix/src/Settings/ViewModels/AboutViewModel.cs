/*
 * Backs the About dialog. On each activation it fills AppVersion by formatting the localized
 * Version string with the application version. It also offers actions to open the product page and
 * to switch from this dialog to the acknowledgments dialog.
 */
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Languages;
using EvriLix.SystemBase.Utils;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;
using EvriLix.UIControls.Interfaces;
using DialogResult = System.Windows.Forms.DialogResult;

namespace EvriLix.Settings.ViewModels
{
    [AppScope(Scope.Singleton, false, AppUsing.Client)]
    public class AboutViewModel : ModalDialogScreen
    {
        private readonly ILinkOpener _linkOpener;
        private readonly ILockerDialogService _lockerDialogService;
        private string _appVersion;

        public string AppVersion
        {
            get => _appVersion;
            // Set raises the change notification, so the bound view shows the new text.
            set => Set(ref _appVersion, value);
        }

        public override DialogType DialogType => DialogType.About;

        public AboutViewModel(ILinkOpener linkOpener, IDialogService dialogService,
            ILockerDialogService lockerDialogService) : base(dialogService)
        {
            _linkOpener = linkOpener;
            _lockerDialogService = lockerDialogService;
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Recomputed on every activation, before the base activation runs.
            AppVersion = string.Format(Strings.Version, SettingsManager.GetAppVersion());
            return base.OnActivateAsync(cancellationToken);
        }

        public void OpenAppPage()
        {
            _linkOpener.ShowEvriLixPage();
        }

        public async Task ShowAcknowledgments()
        {
            // The About dialog is closed, and that close is awaited, before the acknowledgments
            // dialog opens, so the two dialogs are never shown together.
            await Close(DialogResult.None);
            await _lockerDialogService.ShowAcknowledgments();
        }
    }
}
