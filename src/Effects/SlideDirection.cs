/*
 * The four edge-to-edge directions a slide effect can move in.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace Lib.WPF.Effects
{
    public enum SlideDirection
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
    }
}
