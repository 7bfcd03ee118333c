/*
 * Imports user32's GetCursorPos, which writes the cursor's screen position into a POINT passed by
 * reference; POINT's two ints follow the native layout.
 */
using System.Runtime.InteropServices;

namespace Lib.WPF
{
    /// <summary>
    /// Win32 API 封装
    /// </summary>
    internal static class Win32
    {
        #region Win32

        [DllImport("user32.dll")]
        internal static extern bool GetCursorPos(ref POINT point);

        internal struct POINT
        {
            public int X;
            public int Y;
        }
        #endregion
    }
}
