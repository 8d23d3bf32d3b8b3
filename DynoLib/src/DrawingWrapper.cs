/*
 * Declares coredll graphics calls and adds managed bitmap helpers. CreateBitmap turns a header
 * from GetOurNiceBitmap plus raw 24-bit pixel bytes into a complete in-memory BMP file, which is
 * how Helpers.CaptureScreen turns captured DIB memory into a Bitmap. The RGB555 methods pack three
 * 8-bit components into a short and unpack them again, dropping the low three bits of each.
 * DrawAlphaBitmap and DrawAlphaRectangle clip a rectangle and build a row-major array of source
 * pixels. BlendOnto then locks dest, mixes each row in managed memory and writes it back.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;

namespace DynoLib
{
    public class DrawingWrapper
    {
        /// <summary>
        /// Raster operation that Helpers.CaptureScreen passes to BitBlt to copy source pixels
        /// unchanged.
        /// </summary>
        internal const int SRCCOPY = 0x00CC0020;
        
        /// <summary>
        /// Returns a DIB handle and reports its pixel memory through ppvBits; CaptureScreen reads
        /// the captured pixels from that memory.
        /// </summary>
        [DllImport("coredll.dll")]
        internal extern static IntPtr CreateDIBSection(IntPtr hdc, BITMAPINFO pbmi, uint iUsage, out IntPtr ppvBits, IntPtr hSection, uint dwOffset);    
        [DllImport("coredll.dll", EntryPoint="DeleteDC")]
        internal extern static IntPtr DeleteDC(IntPtr hdc);
        [DllImport("coredll.dll")]
        internal extern static IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("coredll.dll")]
        internal extern static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
        [DllImport("coredll.dll", EntryPoint="GetDC")]
        internal extern static IntPtr GetDC(IntPtr hWnd);
        [DllImport("coredll.dll", EntryPoint="GetWindowDC")]
        internal extern static IntPtr GetWindowDC(IntPtr hWnd);
        [DllImport("coredll.dll", EntryPoint="ReleaseDC")]
        internal extern static IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDC);
        [DllImport("coredll.dll", EntryPoint="CreateCompatibleBitmap")]
        internal extern static IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);
        [DllImport("coredll.dll", EntryPoint="DeleteObject")]
        internal extern static bool DeleteObject(IntPtr graphicObject);
        [DllImport("coredll")]
        public extern static bool BitBlt(IntPtr dest, int xdest, int ydest, int width, int height, IntPtr src, int xsrc, int ysrc, uint op);
        [DllImport("coredll")]
        public extern static bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, uint dwRop);
        [DllImport("coredll.dll")]
        public extern static bool StretchBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr 
            hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, uint dwRop);
        [DllImport("coredll.dll")]
        internal extern static IntPtr LocalAlloc(uint flags, int cb);
        [DllImport("coredll.dll")]
        internal extern static IntPtr LocalFree(IntPtr hMem);
        [DllImport("coredll")]
        internal extern static IntPtr GetForegroundWindow();

        /// <summary>
        /// Builds a whole BMP file: a 14-byte file header, the marshalled bi, then the pixel bytes.
        /// Odd widths are rejected before anything is allocated. bitmapData is copied as is, so it
        /// must already have the row layout the header describes.
        /// </summary>
        public static byte[] CreateBitmap(int width, int height, byte[] bitmapData, BITMAPINFO bi)
        {
            if((width & 0x01) == 0x01)
            {
                throw (new ArgumentException("Width must be an even number"));
            }
            
            // Magic number 14 is the size of the header. Each row holds three bytes a pixel,
            // padded to a multiple of four bytes.

            int filesize = 14 + Marshal.SizeOf(typeof(BITMAPINFO)) + ((width * 3 + 3) / 4 * 4) * height;
            // Example: width 4 and height 2 give rows of 12 bytes, so filesize is 14 + 40 + 24 =
            // 78; width 2 gives 6 bytes padded to 8 per row. The new array is zero-filled, which
            // leaves the file header's reserved bytes 6 to 9 at zero.
            byte[] data = new byte[filesize];

            // File header fields: the BMP signature at offset 0 and the total file size at offset
            // 2.
            BitConverter.GetBytes((short)0x4D42).CopyTo(data, 0);
            BitConverter.GetBytes(filesize).CopyTo(data, 0x2);

            // Pixels start straight after both headers, at byte 54, and offset 0x0A records that
            // for readers.
            int dataOffset = 14 + Marshal.SizeOf(typeof(BITMAPINFO));
            BitConverter.GetBytes(dataOffset).CopyTo(data, 0x0A);

            // The info header's marshalled bytes go at offset 0x0E, immediately after the 14-byte
            // file header.
            byte[] bmpcaps = GetBytes(bi);
            System.Buffer.BlockCopy(bmpcaps, 0, data, 0x0E, bmpcaps.Length);

            // Math.Min keeps the copy inside bitmapData when it is shorter than biSizeImage; a
            // longer buffer is cut at biSizeImage, and any room left over stays zero.
            System.Buffer.BlockCopy(bitmapData, 0, data, dataOffset, Math.Min(bitmapData.Length, bi.biSizeImage));

            return data;
        }

        // Get a 16bit 555 color from 3 8 bit components.

        public static short MakeRGB555(Byte r, Byte g, Byte b)
        {
            // Keeps the top five bits of each component and packs red into bits 10-14, green into
            // 5-9 and blue into 0-4. Bit 15 stays clear, so the short is never negative. Example:
            // (255, 128, 0) gives 31<<10 | 16<<5 | 0 = 32256.
            return (short)((r >> 3) << 10 | (g >> 3) << 5 | b >> 3);
        }

        /// <summary>
        /// Same packing as the returning overload, stored into mc; the three components are only
        /// read.
        /// </summary>
        public static void MakeRGB555(ref Byte r, ref Byte g, ref Byte b, ref short mc)
        {
            mc = (short)((r >> 3) << 10 | (g >> 3) << 5 | b >> 3);
            
        }

        // Get a 16bit 555 color from a Color.

        public static short MakeRGB555(Color c)
        {
            return (MakeRGB555(c.R, c.G, c.B));
        }

        /// <summary>
        /// Expands each 5-bit field to 0..248 and builds an opaque Color from the three values.
        /// </summary>
        public static Color FromRGB555(short s)
        {
            byte[] result;

            result = FromRGB555ToBytes(s);

            return (Color.FromArgb(result[0], result[1], result[2]));
        }

        public static byte[] FromRGB555ToBytes(short s)
        {
            byte[] result = new byte[3];

            // Each field is shifted to the top of a byte, and the byte cast drops the fields above
            // it. Example: 32256 gives red 31<<3 = 248, green (1008<<3) & 0xFF = 128 and blue 0.
            // The low three bits come back as zero, so a component of 255 returns as 248.
            result[0] = (byte)(s >> 10 << 3);
            result[1] = (byte)(s >> 5 << 3);
            result[2] = (byte)(s << 3);

            return (result);
        }

        /// <summary>
        /// Fills a caller-supplied array of at least three bytes instead of allocating one; s is
        /// only read.
        /// </summary>
        public static void FromRGB555ToBytes(ref short s, ref byte[] result)
        {
            result[0] = (byte)(s >> 10 << 3);
            result[1] = (byte)(s >> 5 << 3);
            result[2] = (byte)(s << 3);
        }

        /// <summary>
        /// Converts color information in a <c>short</c> to the corresponding integer RGB values.
        /// </summary>
        /// <param name="s"><c>short</c> to be converted into RGB values.</param>
        /// <returns>Array of RGB values, in the order R, G, B.</returns>
        public static int[] FromRGB555ToInts(short s)
        {
            int[] result = new int[3];

            // The byte cast does the masking, so each int lands in 0..248, exactly as in
            // FromRGB555ToBytes.
            result[0] = (byte)(s >> 10 << 3);
            result[1] = (byte)(s >> 5 << 3);
            result[2] = (byte)(s << 3);

            return (result);
        }

        /// <summary>
        /// Marshals o into a temporary unmanaged block of its marshalled size and copies that block
        /// into a managed array. The result is the struct's bytes in declaration order, which is 40
        /// bytes for BITMAPINFO. The block is freed before returning.
        /// </summary>
        private static byte[] GetBytes(Object o)
        {
            int size = Marshal.SizeOf(o.GetType());

            IntPtr pMem = LocalAlloc(0x40, size);
            Marshal.StructureToPtr(o, pMem, false);

            byte[] container = new byte[size];
            Marshal.Copy(pMem, container, 0, size);

            LocalFree(pMem);

            return container;
        }

        /// <summary>
        /// Blends src onto dest over the rectangle, clipped to both bitmaps: each pixel becomes
        /// src * alpha + dest * (1 - alpha).
        /// </summary>
        public static void DrawAlphaBitmap(Bitmap dest, int x, int y, int width, int height, Bitmap src, double alpha)
        {
            // Clipped to dest here and to src on the next line, so every point of area lies inside
            // both bitmaps. The same coordinates are read from src and written on dest, with no
            // offset between the two.
            Rectangle area = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(0, 0, dest.Width, dest.Height));
            area.Intersect(new Rectangle(0, 0, src.Width, src.Height));
            // An empty or inverted overlap leaves dest untouched.
            if (area.Width <= 0 || area.Height <= 0)
                return;

            // src is unlocked before BlendOnto locks dest, so the two locks never overlap and src
            // and dest may be the same Bitmap.
            BitmapData data = LockAll(src, ImageLockMode.ReadOnly);
            int[] pixels = new int[area.Width * area.Height];
            // Row r of area fills pixels from index r * area.Width, which is the indexing
            // BlendOnto expects.
            for (int row = 0; row < area.Height; row++)
                Marshal.Copy(Scan(data, area, row), pixels, row * area.Width, area.Width);
            src.UnlockBits(data);

            BlendOnto(dest, area, pixels, alpha);
        }

        /// <summary>
        /// Blends one colour onto dest over the rectangle, clipped to it: each pixel becomes
        /// colour * alpha + dest * (1 - alpha).
        /// </summary>
        public static void DrawAlphaRectangle(Bitmap dest, int x, int y, int width, int height, Color colour, double alpha)
        {
            // Only dest limits the area, since there is no source bitmap to clip against.
            Rectangle area = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(0, 0, dest.Width, dest.Height));
            if (area.Width <= 0 || area.Height <= 0)
                return;

            int[] pixels = new int[area.Width * area.Height];
            // Every entry holds the colour's ARGB value, but BlendOnto mixes only the red, green
            // and blue bytes, so the colour's own alpha has no effect.
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = colour.ToArgb();

            BlendOnto(dest, area, pixels, alpha);
        }

        // The whole bitmap is locked: libgdiplus writes a locked part back at the wrong rows.
        private static BitmapData LockAll(Bitmap bitmap, ImageLockMode mode)
        {
            // Format32bppArgb makes each pixel one 4-byte int, which Scan's X * 4 and the blend
            // loop rely on.
            return bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), mode, PixelFormat.Format32bppArgb);
        }

        private static IntPtr Scan(BitmapData data, Rectangle area, int row)
        {
            // Byte address of the first pixel of the given row of area. Example: Stride 400, area
            // at (10, 5), row 2 gives Scan0 + 7*400 + 10*4 = Scan0 + 2840.
            return new IntPtr(data.Scan0.ToInt64() + (area.Y + row) * data.Stride + area.X * 4);
        }

        // Blends the pixels, one per point of area row by row, onto dest; dest keeps its own alpha.
        private static void BlendOnto(Bitmap dest, Rectangle area, int[] pixels, double alpha)
        {
            BitmapData data = LockAll(dest, ImageLockMode.ReadWrite);
            // One reusable row buffer: each dest row is read, blended in managed memory and copied
            // back before the next row is read.
            int[] line = new int[area.Width];
            for (int row = 0; row < area.Height; row++)
            {
                IntPtr scan = Scan(data, area, row);
                Marshal.Copy(scan, line, 0, area.Width);
                for (int col = 0; col < area.Width; col++)
                {
                    int s = pixels[row * area.Width + col];
                    int d = line[col];
                    // Dest's alpha byte is kept unchanged, and the source pixel's alpha is never
                    // used.
                    int mixed = d & unchecked((int)0xFF000000);
                    // Shifts 0, 8 and 16 cover the blue, green and red bytes of the ARGB int. Each
                    // channel is s*alpha + d*(1-alpha), rounded by adding 0.5 before truncation.
                    // Example: s 200, d 100 and alpha 0.25 give 50 + 75 + 0.5 = 125.5, stored as
                    // 125.
                    for (int shift = 0; shift < 24; shift += 8)
                        mixed |= (int)(((s >> shift) & 0xFF) * alpha + ((d >> shift) & 0xFF) * (1 - alpha) + 0.5) << shift;
                    line[col] = mixed;
                }
                Marshal.Copy(line, 0, scan, area.Width);
            }
            // Unlocking commits the rows written through scan back into dest.
            dest.UnlockBits(data);
        }

        // Creates a 24 bit uncompressed bitmap header of the given size.
        public static BITMAPINFO GetOurNiceBitmap(int width, int height)
        {
            // Produces the header used both for CreateDIBSection and for CreateBitmap in
            // CaptureScreen.
            BITMAPINFO bmi1 = new BITMAPINFO();

            // Marshal.SizeOf of this class is 40 bytes: nine ints and two shorts.
            bmi1.biSize = Marshal.SizeOf(bmi1);
            bmi1.biBitCount = 24;
            bmi1.biPlanes = 1;
            bmi1.biWidth = width;
            bmi1.biHeight = height;
            bmi1.biXPelsPerMeter = 2834;
            bmi1.biYPelsPerMeter = 2834;
            // Three bytes per pixel with no row padding: 240 by 320 gives 230400.
            bmi1.biSizeImage = (bmi1.biWidth * bmi1.biHeight * bmi1.biBitCount)/8;
            bmi1.biClrUsed = 0; // colors used in bitmap, not used!
            bmi1.biClrImportant = 0; // colors important in bitmap, not used!
            bmi1.biCompression = 0; // BI_RGB

            return (bmi1);
        }

    }
}
