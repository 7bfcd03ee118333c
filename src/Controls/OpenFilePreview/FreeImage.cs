using System.Runtime.InteropServices;

namespace Lib.WPF.Controls.OpenFilePreview
{
    internal interface IFreeImage
    {
        System.Drawing.Bitmap LoadImageFormFreeImage(string FileName);
    }

    /// <summary>
    /// Values are fixed explicitly. FIF_IFF is an alias of FIF_LBM (5), so both names compare
    /// equal, and a lookup by value returns either name.
    /// </summary>
    internal enum FREE_IMAGE_FORMAT
    {
        FIF_UNKNOWN = -1,
        FIF_BMP = 0,
        FIF_ICO = 1,
        FIF_JPEG = 2,
        FIF_JNG = 3,
        FIF_KOALA = 4,
        FIF_LBM = 5,
        FIF_IFF = FIF_LBM,
        FIF_MNG = 6,
        FIF_PBM = 7,
        FIF_PBMRAW = 8,
        FIF_PCD = 9,
        FIF_PCX = 10,
        FIF_PGM = 11,
        FIF_PGMRAW = 12,
        FIF_PNG = 13,
        FIF_PPM = 14,
        FIF_PPMRAW = 15,
        FIF_RAS = 16,
        FIF_TARGA = 17,
        FIF_TIFF = 18,
        FIF_WBMP = 19,
        FIF_PSD = 20,
        FIF_CUT = 21,
        FIF_XBM = 22,
        FIF_XPM = 23,
        FIF_DDS = 24,
        FIF_GIF = 25,
        FIF_HDR = 26
    };

    /// <summary>
    /// Sequential layout keeps the declared byte order, Blue first, when marshalled as four bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct RGBQUAD
    {
        internal byte Blue;
        internal byte Green;
        internal byte Red;
        internal byte Reserved;
    };

    internal enum FileType
    {
        Image = 0,
        AvData = 1
    };
}
