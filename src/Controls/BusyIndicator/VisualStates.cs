/*
 * Names of the visual state groups and states that the busy indicator's template switches between:
 * a busy/idle group and a visible/hidden group.
 */
namespace Lib.WPF.Controls.BusyIndicator
{
    internal static class VisualStates
    {
        // BusyIndicator
        public const string GroupBusyStatus = "BusyStatusStates";
        public const string StateBusy = "Busy";
        public const string StateIdle = "Idle";

        public const string GroupVisibility = "VisibilityStates";
        public const string StateVisible = "Visible";
        public const string StateHidden = "Hidden";
    }
}
