/*
 * Hosts an open-file view model and its user control in a borderless, non-resizable window that
 * sizes to its content and is centred on the owner. The constructor binds the control to the view
 * model and gives the view model two callbacks, which it can use to show the window modally and to
 * close it. ShowDialog asks the view model for a result and copies its selected path into
 * SelectedFilePath only when that result is true.
 */
using System.Windows;
using System.Windows.Controls;
using Lib.WPF.Controls.MessageBox;

namespace Lib.WPF.Controls.OpenFileDialog
{
    public class OpenDialogBase
    {
        private Window _window;
        private readonly OpenDialogViewModelBase _dialog;
        private readonly Window _owner;

        internal OpenDialogBase(Window owner, string title, OpenDialogViewModelBase dialog, UserControl content)
        {
            _owner = owner;
            _dialog = dialog;
            content.DataContext = _dialog;
            // These are plain assignments, so they replace any callbacks the view model held
            // before.
            _dialog.CloseOpenDialogEventHandler = _dialog_CloseOpenDialogEventHandler;
            _dialog.ShowOpenDialogEventHandler = _dialog_ShowOpenDialogEventHandler;
            // _window is created only here, so both callbacks depend on this step having run.
            CreateContainer(title, content);
        }

        public string SelectedFilePath { get; set; }


        private void _dialog_ShowOpenDialogEventHandler()
        {
            _window.ShowDialog();
        }

        private void _dialog_CloseOpenDialogEventHandler()
        {
            _window.Close();
        }

        public bool? ShowDialog()
        {
            var result = _dialog.Show();
            // A null or false result leaves SelectedFilePath at its previous value.
            if (result ?? false)
            {
                SelectedFilePath = _dialog.SelectPath;
            }

            return result;
        }

        private void CreateContainer(string title, UserControl content)
        {
            _window = new SLWindowBase
            {
                AllowsTransparency = true,
                Content = content,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Title = title,
                WindowStyle = WindowStyle.None,
                Visibility = Visibility.Collapsed,
                WindowState = WindowState.Normal,
            };
            Helper.SetWindowOwner(_window, _owner);
            _window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
