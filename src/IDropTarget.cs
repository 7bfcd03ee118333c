/*
 * Handlers for each WPF drag-and-drop stage over a target, each given the event's arguments.
 */
using System.Windows;

namespace Lib.WPF
{
    public interface IDropTarget
    {
        void DragEnter(DragEventArgs e);
        void DragOver(DragEventArgs e);
        void DragLeave(DragEventArgs e);
        void Drop(DragEventArgs e);
    }
}
