/*
 * Loads an image file into a GDI+ Bitmap through native FreeImage functions imported by P/Invoke
 * with wide-string file names. The format is found from the file's content or else from its name,
 * then the picture is loaded, converted to 32 bits per pixel, and its pixels are copied into a
 * locked 32bpp ARGB bitmap. The native image handles are unloaded before the method returns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Lib.WPF.Controls.OpenFilePreview
{
    internal interface IFreeImage
    {
        Bitmap LoadImageFromFreeImage(string fileName);
    }

    /// <summary>
    /// Loads pictures through the native FreeImage.dll, which must stand beside the program.
    /// </summary>
    internal class FreeImage : IFreeImage
    {
        /// <summary>
        /// The DLL is looked up at the first call of any import below, and that call throws
        /// DllNotFoundException if it cannot be found.
        /// </summary>
        private const string FreeImageDll = "FreeImage.dll";

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_GetFileTypeU")]
        private static extern FREE_IMAGE_FORMAT GetFileType([MarshalAs(UnmanagedType.LPWStr)] string fileName, int size);

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_GetFIFFromFilenameU")]
        private static extern FREE_IMAGE_FORMAT GetFIFFromFilename([MarshalAs(UnmanagedType.LPWStr)] string fileName);

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_LoadU")]
        private static extern IntPtr Load(FREE_IMAGE_FORMAT format, [MarshalAs(UnmanagedType.LPWStr)] string fileName, int flags);

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_ConvertTo32Bits")]
        private static extern IntPtr ConvertTo32Bits(IntPtr dib);

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_GetWidth")]
        private static extern uint GetWidth(IntPtr dib);

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_GetHeight")]
        private static extern uint GetHeight(IntPtr dib);

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_ConvertToRawBits")]
        private static extern void ConvertToRawBits(IntPtr bits, IntPtr dib, int pitch, uint bpp, uint redMask, uint greenMask, uint blueMask, bool topDown);

        [DllImport(FreeImageDll, EntryPoint = "FreeImage_Unload")]
        private static extern void Unload(IntPtr dib);

        /// <summary>
        /// Finds the format by content, then by file name; an unknown format or a failed load
        /// gives null.
        /// </summary>
        public Bitmap LoadImageFromFreeImage(string fileName)
        {
            var format = GetFileType(fileName, 0);
            if (format == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
            {
                format = GetFIFFromFilename(fileName);
            }

            if (format == FREE_IMAGE_FORMAT.FIF_UNKNOWN)
            {
                return null;
            }

            // Only the 32-bit copy is used from here on, so the first image is unloaded straight
            // after conversion.
            var dib = Load(format, fileName, 0);
            var dib32 = ConvertTo32Bits(dib);
            Unload(dib);
            if (dib32 == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                // The native width and height are unsigned and are cast to int for the Bitmap
                // size.
                var bitmap = new Bitmap((int) GetWidth(dib32), (int) GetHeight(dib32), PixelFormat.Format32bppArgb);
                // Locking the whole bitmap write-only gives Scan0 and Stride; the native call
                // writes each row at Stride spacing, and its masks put red in bits 16–23, green in
                // bits 8–15 and blue in bits 0–7, matching the Format32bppArgb layout.
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                // FreeImage keeps rows bottom-up in BGRA order; GDI+ wants them top-down.
                ConvertToRawBits(data.Scan0, dib32, data.Stride, 32, 0x00FF0000, 0x0000FF00, 0x000000FF, true);
                bitmap.UnlockBits(data);
                return bitmap;
            }
            finally
            {
                // The 32-bit image is released whether the copy succeeds or throws.
                Unload(dib32);
            }
        }
    }

    /// <summary>
    /// Passed to and returned from the native calls as its underlying int, so each member has to
    /// keep the number the native library uses; -1 is the unknown result tested above.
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
    /// Sequential layout keeps the fields in the order Blue, Green, Red, Reserved in memory, one
    /// byte each.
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
