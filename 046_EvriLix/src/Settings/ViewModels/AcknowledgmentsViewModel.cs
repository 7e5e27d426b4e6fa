/*
 * Fills the acknowledgments dialog from a JSON array embedded in the assembly resources, each time
 * the dialog activates. Entries are deserialized with Json.NET. Entries whose Version is newer
 * than the running application are dropped. The rest are added, sorted by Title, to a bindable
 * collection that the view shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Models;
using EvriLix.Properties;
using EvriLix.SystemBase.Utils;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;

namespace EvriLix.Settings.ViewModels
{
    using Resources = EvriLix.Properties.Resources;

    [AppScope(Scope.Singleton, false, AppUsing.Client)]
    public class AcknowledgmentsViewModel : ModalDialogScreen
    {
        public BindableCollection<Acknowledgment> Acknowledgments { get; set; } =
            new BindableCollection<Acknowledgment>();

        public AcknowledgmentsViewModel(IDialogService dialogService) : base(dialogService)
        {
        }

        public override DialogType DialogType => DialogType.Acknowledgments;

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Cleared first so that repeated activations of this singleton do not duplicate
            // entries.
            Acknowledgments.Clear();

            Acknowledgment[] acknowledgments;
            using (var stream = new MemoryStream(Resources.acknowledgments))
            using (var reader = new StreamReader(stream))
            {
                acknowledgments = JsonConvert.DeserializeObject<Acknowledgment[]>(reader.ReadToEnd());
            }

            Acknowledgments.AddRange(acknowledgments.Where(IsVersionValid).OrderBy(item => item.Title));
            return base.OnActivateAsync(cancellationToken);
        }

        private bool IsVersionValid(Acknowledgment item)
        {
            // An entry with no version applies to every application version.
            if (string.IsNullOrWhiteSpace(item.Version))
            {
                return true;
            }

            // Example: with application version 2.5, an entry of 3.0 is dropped and one of 2.5 is
            // kept. A non-empty Version that is not a valid version string throws from the Version
            // constructor.
            return new Version(item.Version) <= new Version(SettingsManager.GetAppVersion());
        }
    }
}
