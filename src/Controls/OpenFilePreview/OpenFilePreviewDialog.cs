using System.Windows;
using Lib.WPF.Controls.OpenFileDialog;

namespace Lib.WPF.Controls.OpenFilePreview
{
    /// <summary>
    /// An open-file dialog with a preview pane for pictures and audio/video files. filter takes the
    /// usual "Pictures|*.png;*.jpg|Video|*.mp4" form.
    /// </summary>
    public class OpenFilePreviewDialog : OpenDialogBase
    {
        public OpenFilePreviewDialog(Window owner, string title, string filter)
            : base(owner, title, new OpenFilePreviewModel(filter), new OpenFilePreviewView())
        {
        }
    }
}
