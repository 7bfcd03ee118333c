using System.Windows;

namespace Lib.WPF
{
    internal static class Helper
    {
        /// <summary>
        /// Sets the owner only when one is given, so a dialog without an owner stays free.
        /// </summary>
        internal static void SetWindowOwner(Window window, Window owner)
        {
            if (owner != null)
            {
                window.Owner = owner;
            }
        }
    }
}
