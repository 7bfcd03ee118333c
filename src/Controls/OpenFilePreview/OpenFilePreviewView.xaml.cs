/*
 * Code-behind for a preview pane that plays audio or video in a MediaElement or shows an image,
 * driven by an OpenFilePreviewModel taken from DataContext. On load it subscribes to the model's
 * FileChanged and sets a 500 ms timer that copies the playback position into the slider. Each file
 * change resets the player, slider and image, then loads the new file according to its FileType.
 * MediaOpened sets the slider range and starts the timer, and MediaEnded marks the end so that
 * Play rewinds first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Path = System.IO.Path;

namespace Lib.WPF.Controls.OpenFilePreview
{
    public partial class OpenFilePreviewView : UserControl
    {
        private OpenFilePreviewModel _data;
        private readonly DispatcherTimer _timer;
        /// <summary>
        /// Set by MediaEnded and cleared on a file change, when media opens, and after Play
        /// rewinds.
        /// </summary>
        private bool _isEnd;

        internal OpenFilePreviewView()
        {
            InitializeComponent();
            Loaded += OpenFilePreviewView_Loaded;
            _timer = new DispatcherTimer();
        }

        private void OpenFilePreviewView_Loaded(object sender, RoutedEventArgs e)
        {
            MinWidth = 1500;
            MaxWidth = SystemParameters.PrimaryScreenWidth;
            MaxHeight = SystemParameters.PrimaryScreenHeight;
            MinHeight = 700;
            // Only the first pass reads DataContext and subscribes, so a later Loaded adds no
            // second FileChanged handler.
            if (_data == null)
            {
                _data = (OpenFilePreviewModel) DataContext;
                _data.FileChanged += _data_FileChanged;
            }

            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += _timer_Tick;
        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            // The slider counts in seconds, matching the Maximum set on open, so 1:30 into the
            // file reads 90.
            sldProgress.Value = Media.Position.TotalSeconds;
        }

        private void _data_FileChanged(object sender, EventArgs e)
        {
            try
            {
                _isEnd = false;
                // The timer stays stopped until the new media raises MediaOpened.
                _timer.Stop();
                Media.Stop();
                Media.Source = null;
                sldProgress.Value = 0;
                image.Source = null;
                // Any other file type leaves both controls empty.
                if (_data.FileType == FileType.AvData)
                {
                    Media.Visibility = Visibility.Visible;
                    image.Visibility = Visibility.Collapsed;
                    Media.Source = new Uri(_data.SelectedFile.Path, UriKind.RelativeOrAbsolute);
                    Media.Play();
                }
                else if (_data.FileType == FileType.Image)
                {
                    Media.Visibility = Visibility.Collapsed;
                    image.Visibility = Visibility.Visible;
                    image.Source = ImageHelper.ChangeBitmapToImageSource(ImageHelper.FreeImageToBitmap(_data.SelectedFile.Path));
                }
            }
            catch (Exception)
            {
            }
        }


        private void Folders_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_data == null)
            {
                _data = (OpenFilePreviewModel) DataContext;
            }

            _data.SelectedFolder = (FolderItem) e.NewValue;
        }

        private void Open_OnClick(object sender, RoutedEventArgs e)
        {
            _data.Open();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            _data.Cancel();
        }

        private void Play_OnClick(object sender, RoutedEventArgs e)
        {
            // After MediaEnded the media and the slider are rewound before playing again.
            if (_isEnd)
            {
                Media.Position = TimeSpan.Zero;
                sldProgress.Value = 0;
                _isEnd = false;
            }

            Media.Play();
        }

        private void Pause_OnClick(object sender, RoutedEventArgs e)
        {
            Media.Pause();
        }


        private void Media_OnMediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                _isEnd = false;
                // NaturalDuration has no TimeSpan when the media has no known length, and the
                // catch then leaves the range unset and the timer stopped.
                sldProgress.Maximum = Media.NaturalDuration.TimeSpan.TotalSeconds;
                _timer.Start();
            }
            catch (Exception)
            {
            }
        }

        private void Media_OnMediaEnded(object sender, RoutedEventArgs e)
        {
            _isEnd = true;
        }
    }
}
