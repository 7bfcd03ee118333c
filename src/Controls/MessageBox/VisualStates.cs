/*
 * Name of the visual state group that selects a message box's button set, and one state name per
 * set.
 */
namespace Lib.WPF.Controls.MessageBox
{
    internal static class VisualStates
    {
        // MessageBox
        public const string MessageBoxButtonsGroup = "MessageBoxButtonsGroup";
        public const string OK = "OK";
        public const string OKCancel = "OKCancel";
        public const string YesNo = "YesNo";
        public const string YesNoCancel = "YesNoCancel";
    }
}
