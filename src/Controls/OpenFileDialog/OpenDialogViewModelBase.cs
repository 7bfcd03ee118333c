using System;
using System.ComponentModel;

namespace Lib.WPF.Controls.OpenFileDialog
{
    /// <summary>
    /// The view model side of OpenDialogBase: Show blocks in ShowOpenDialogEventHandler until a
    /// close stores the result and calls CloseOpenDialogEventHandler.
    /// </summary>
    internal abstract class OpenDialogViewModelBase : INotifyPropertyChanged
    {
        private bool? _result;

        public event PropertyChangedEventHandler PropertyChanged;

        public Action ShowOpenDialogEventHandler { get; set; }

        public Action CloseOpenDialogEventHandler { get; set; }

        public string SelectPath { get; set; }

        /// <summary>
        /// Gives true or false as the dialog was closed, null when its window was closed another way.
        /// </summary>
        public bool? Show()
        {
            _result = null;
            ShowOpenDialogEventHandler();
            return _result;
        }

        protected void Close(bool result)
        {
            _result = result;
            CloseOpenDialogEventHandler();
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
