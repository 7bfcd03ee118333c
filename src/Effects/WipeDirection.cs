/*
 * Wipe directions: the four edge-to-edge ones plus the four corner-to-opposite-corner diagonals.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace Lib.WPF.Effects
{
    public enum WipeDirection
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
        TopLeftToBottomRight,
        BottomRightToTopLeft,
        BottomLeftToTopRight,
        TopRightToBottomLeft,
    }
}
