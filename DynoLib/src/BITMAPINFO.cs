/*
 * Mirrors the 40-byte bitmap info header in declaration order, so it can be passed to GDI calls
 * and copied byte for byte into BMP files built by DrawingWrapper.
 */
using System.Runtime.InteropServices;

namespace DynoLib
{
    // Windows CE BITMAPINFOHEADER
    [StructLayout(LayoutKind.Sequential)]
    public class BITMAPINFO
    {
        public int biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        public int biCompression;
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;
    }
}
