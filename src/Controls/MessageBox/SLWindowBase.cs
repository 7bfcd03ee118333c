using System.Windows;

namespace Lib.WPF.Controls.MessageBox
{
    /// <summary>
    /// The window that hosts the library's dialogs.
    /// </summary>
    public class SLWindowBase : Window
    {
    }
}
