/*
 * Lists running processes in a modal, always-on-top dialog and closes it with a Yes or No result.
 * Each process from the process start service is wrapped in a ProcessInfoViewModel, which works
 * out its display name at construction and loads the executable icon only when first asked. The
 * two button methods pass their result to the base class Close.
 */
using System;
using EvriLix.Data.Client.Enums;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using EvriLix.Core.Helpers;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;
using Caliburn.Micro;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging.Enums;
using EvriLix.FileSystem.Shared.Icons;
using System.Windows.Media;
using System.Linq;
using Application = System.Windows.Application;
using Screen = Caliburn.Micro.Screen;

namespace EvriLix.FilesInUseDialog.ViewModels {
    [AppScope(Scope.Default)]
    public class FilesInUseDialogViewModel : ModalDialogScreen {
        public BindableCollection<ProcessInfoViewModel> OpenFileProcessList { get; set; } = new BindableCollection<ProcessInfoViewModel>();

        public FilesInUseDialogViewModel(IDialogService dialogService, IProcessStartService processStartService, IMelranexLogger logger) : base(dialogService) {
            // The list is filled once, here, so processes that start or exit later do not change
            // it.
            OpenFileProcessList.AddRange(processStartService.GetRunningProcesses().Select(pi => new ProcessInfoViewModel(logger, pi)));
        }

        public override DialogType DialogType { get { return DialogType.OnTop; } }

        public async Task FilesButtonYes() {
            await Close(DialogResult.Yes);
        }

        public async Task FilesButtonNo() {
            await Close(DialogResult.No);
        }
    }

    public class ProcessInfoViewModel : Screen {
        private readonly IMelranexLogger _logger;
        private string _name;
        /// <summary>
        /// Lazy defers the icon lookup, including the read of MainModule, until Icon is first read.
        /// </summary>
        private readonly Lazy<ImageSource> _icon;

        public string Name {
            get {
                return _name;
            }
            set {
                Set(ref _name, value);
            }
        }

        public virtual ImageSource Icon => _icon.Value;

        public ProcessInfoViewModel(IMelranexLogger logger, Process process) {
            _logger = logger;
            _icon = new Lazy<ImageSource>(() => IconManager.FindIconForExecutable(process.MainModule?.FileName, false));
            _name = GetDisplayName(process);
        }

        /// <summary>
        /// Returns the main window title if there is one; otherwise builds "&lt;start file name&gt;
        /// - &lt;product&gt;", where product falls back from ProductName to FileDescription to the
        /// process name. For example, with no title, no ProductName and a FileDescription of
        /// "Editor", the result ends in " - Editor".
        /// </summary>
        private string GetDisplayName(Process process) {
            if (!string.IsNullOrEmpty(process.MainWindowTitle)) {
                return process.MainWindowTitle;
            }

            var fileName = process.ProcessName;
            try {
                fileName = process.MainModule?.FileVersionInfo.ProductName ?? process.MainModule?.FileVersionInfo.FileDescription ?? fileName;
            } catch (System.Exception ex) {
                _logger.Error("Error retrieving file information", ex, MelranexLoggerScope.Default);
            }

            return $"{IO.GetFileName(process.StartInfo.FileName)} - {fileName}";
        }
    }
}
