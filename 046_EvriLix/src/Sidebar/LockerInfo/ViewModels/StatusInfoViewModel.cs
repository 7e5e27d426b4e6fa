/*
 * Holds one row of the status popup: a title, an explanatory subtitle, an icon and the FileStatus
 * the row describes, each raising change notification through Caliburn's Set.
 * PopupStatusInfoViewModel creates these rows from localized strings, and the constructor fills
 * every field.
 */
using System.Windows.Media;

using Caliburn.Micro;

using EvriLix.Data.Enums;

namespace EvriLix.Sidebar.LockerInfo.ViewModels
{
    public class StatusInfoViewModel : Screen
    {
        private string _title;
        private ImageSource _image;
        private string _subtitle;

        private FileStatus _fileStatus;

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            set => Set(ref _subtitle, value);
        }

        public ImageSource Image
        {
            get => _image;
            set => Set(ref _image, value);
        }

        public FileStatus FileStatus
        {
            get => _fileStatus;
            set => Set(ref _fileStatus, value);
        }

        public StatusInfoViewModel(string title, string subtitle, ImageSource image, FileStatus fileStatus)
        {
            Title = title;
            Subtitle = subtitle;
            Image = image;
            FileStatus = fileStatus;
        }
    }
}
