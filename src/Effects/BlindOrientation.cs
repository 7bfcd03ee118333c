/*
 * The two orientations, vertical or horizontal, that a blind effect can take.
 */
using System.Windows;
using System.Windows.Media.Effects;

namespace Lib.WPF.Effects
{
    public enum BlindOrientation
    {
        Vertical,
        Horizontal
    }
}
