/*
 * Asks where an existing folder should become a locker. The paths come from ConvertToLockerData
 * and the destination and remember flag are bound from the view. Convert stores the destination
 * only if RememberChoice is set. It then publishes a ConvertToLockerMessage carrying the
 * destination and both paths, and closes with DialogResult.None. The conversion itself is driven
 * by that message, not by the dialog result.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Media;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Enums;
using EvriLix.Properties;
using EvriLix.Services.LockerDialog.Models;
using EvriLix.Services.Messages;
using EvriLix.SystemBase.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;

namespace EvriLix.Services.LockerDialog.ViewModels;

public class ConvertToLockerDialogViewModel : ModalDialogScreen
{
    private readonly IEventAggregator _eventAggregator;
    private readonly IUserSettingsManager _userSettingsManager;

    private string _lockerPath;
    private string _sourcePath;
    private LockerDestinationEnum _lockerDestinationOption;
    private bool _rememberChoice;

    public ConvertToLockerDialogViewModel(IDialogService dialogService, IEventAggregator eventAggregator,
                IUserSettingsManager userSettingsManager, ConvertToLockerData convertToLockerData)
                : base(dialogService)
    {
        _eventAggregator = eventAggregator;
        _userSettingsManager = userSettingsManager;

        _lockerPath = convertToLockerData.LockerPath;
        _sourcePath = convertToLockerData.SourcePath;

        Icon = Properties.Resources.convert_to_locker.ToImageSource();
    }

    public ImageSource Icon { get; }

    public LockerDestinationEnum LockerDestinationOption
    {
        get => _lockerDestinationOption;
        set => Set(ref _lockerDestinationOption, value);
    }

    public bool RememberChoice
    {
        get => _rememberChoice;
        set => Set(ref _rememberChoice, value);
    }

    public override DialogType DialogType => DialogType.ConvertToLockerDialog;

    /// <summary>
    /// The choice is saved before the message goes out, and the dialog closes last.
    /// </summary>
    public async Task Convert()
    {
        if (_rememberChoice)
        {
            SaveLockerDestinationOption();
        }

        PublishConvertToLockerEvent();
        await Close(DialogResult.None);
    }

    private void PublishConvertToLockerEvent()
    {
        // The publish task is not awaited, so the dialog closes without waiting for the message's
        // handlers.
        _eventAggregator.PublishOnUIThreadAsync(new ConvertToLockerMessage(_lockerDestinationOption, _lockerPath, _sourcePath));
    }

    private void SaveLockerDestinationOption()
    {
        _userSettingsManager.SetLockerDestinationOption(_lockerDestinationOption, true);
    }
}
