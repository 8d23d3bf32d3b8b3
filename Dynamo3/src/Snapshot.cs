using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;

namespace Dynamo3
{
	/// <summary>
	/// Summary description for Snapshot.
	/// </summary>
	public class Snapshot
	{
		private Process process;
		private Bitmap bitmap;
		public String Title;
		private Rectangle frame;
		private ArrayList animationFrames;

		/// <summary>
		/// Creating a Snapshot captures at once, so it brings this process's window to the front if
		/// it is not already there.
		/// </summary>
		public Snapshot(Process p)
		{
			this.process = p;

			//frame has width=0 and height=0
			frame = new Rectangle(
				Screen.PrimaryScreen.WorkingArea.Size.Width / 2,
				Screen.PrimaryScreen.WorkingArea.Size.Height / 2,
				0,
				0);

			// Capacity covers the start frame, animationSpeed - 1 in-between frames and the final
			// frame.
			animationFrames = new ArrayList(Settings.animationSpeed + 1);

			this.Capture();
		}

		public Bitmap Bitmap { get { return this.bitmap; } }
		public Process Process { get { return this.process; } }


		/*
		 * 'Capture' takes a snapshot of the working area
		 */
		public void Capture()
		{
			// The capture reads whatever window is in the foreground, so the process must be
			// activated first or another program's window would be captured.
			if (!process.IsActive())
				process.Activate();

			IntPtr hwnd = PlatformInvoke.CoreDll.GetForegroundWindow();
			// The capture size is always the primary screen's working area, not the window's own
			// size.
			Size size = Screen.PrimaryScreen.WorkingArea.Size;

			IntPtr hDC = PlatformInvoke.CoreDll.GetDC(hwnd);
			IntPtr hMemDC = PlatformInvoke.CoreDll.CreateCompatibleDC(hDC);

			// A 24-bit header, so biSizeImage is width * height * 3; for example, 240x320 gives
			// 230400 bytes.
			BITMAPINFO bi = DrawingWrapper.GetOurNiceBitmap(size.Width, size.Height);

			IntPtr pixelmap;
			IntPtr hBitmap = PlatformInvoke.CoreDll.CreateDIBSection(IntPtr.Zero, bi, 0, out pixelmap, new IntPtr(0), 0);
			IntPtr hOldBitmap = PlatformInvoke.CoreDll.SelectObject(hMemDC, hBitmap);

			IntPtr src = PlatformInvoke.CoreDll.GetWindowDC(hwnd);

			PlatformInvoke.CoreDll.BitBlt(hMemDC, 0, 0, size.Width, size.Height, src, 0, 0, 0x00CC0020 /* SRCCOPY */);

			// The pixels are copied into a managed array before the DC and the bitmap are
			// released, because pixelmap points into the DIB section's memory.
			byte[] data = new byte[bi.biSizeImage];
			Marshal.Copy(pixelmap, data, 0, bi.biSizeImage);
			// The old bitmap is selected back before DeleteDC so the memory DC no longer holds the
			// DIB when it is deleted.
			PlatformInvoke.CoreDll.SelectObject(hMemDC, hOldBitmap);
			PlatformInvoke.CoreDll.DeleteDC(hMemDC);
			PlatformInvoke.CoreDll.ReleaseDC(hwnd, hDC);
			PlatformInvoke.CoreDll.ReleaseDC(hwnd, src);

			// pixelmap belongs to the DIB section, which is deleted with it.
			PlatformInvoke.CoreDll.DeleteObject(hBitmap);

			// CreateBitmap throws ArgumentException when the working area width is odd.
			byte[] data1 = DrawingWrapper.CreateBitmap(size.Width, size.Height, data, bi);
			MemoryStream stream = new MemoryStream(data1);

			Bitmap bmp = new Bitmap(stream);//fits 100%

			/* Quality Setting < 100% */
			if (Settings.snapshotQuality > 0.0 && Settings.snapshotQuality < 1.0)
			{
				// For example, a quality of 0.5 on 240x320 gives 120x160. A quality of 0 or less,
				// or 1 or more, keeps the full-size bitmap.
				Bitmap screen = new Bitmap((int)((double)size.Width * Settings.snapshotQuality),(int)((double)size.Height * Settings.snapshotQuality));

				Graphics g = Graphics.FromImage(screen);
				ImageAttributes atts = new ImageAttributes();
				g.DrawImage(bmp, new Rectangle(0, 0, screen.Width, screen.Height),0,0,bmp.Width,bmp.Height, GraphicsUnit.Pixel,atts);
				atts.Dispose();
				g.Dispose();
				bmp.Dispose();
				bmp = screen;
			}
	
			this.bitmap = bmp;
		}

		//used to calculate a new transition
		public void CalculateTransition(Rectangle finalFrame)
		{
			this.CalculateTransition(this.frame,finalFrame);
		}

		//used to calculate a new transition
		public void CalculateTransition(Rectangle startingFrame, Rectangle finalFrame)
		{
			// The given start frame becomes the current frame, so Contains reports against it
			// until the next Draw.
			this.frame = startingFrame;

			// Each delta is the per-step change of one edge. For example, left moving from 0 to
			// 100 with animationSpeed 10 moves 10 per frame.
			double deltaLeft = (finalFrame.Left - frame.Left) / Settings.animationSpeed;
			double deltaRight = (finalFrame.Right - frame.Right) / Settings.animationSpeed;
			double deltaTop = (finalFrame.Top - frame.Top) / Settings.animationSpeed;
			double deltaBottom = (finalFrame.Bottom - frame.Bottom) / Settings.animationSpeed;
			
			animationFrames.Clear();
			animationFrames.Add(frame);
			for ( int i = 1; i < Settings.animationSpeed; i++ )
			{
				// Width and height come from the moving edges, since width changes by (right delta
				// - left delta) per step.
				Rectangle frame = new Rectangle(
					this.frame.Left + (int)((double)i * deltaLeft),
					this.frame.Top + (int)((double)i * deltaTop),
					this.frame.Width + (int)((double)i * (deltaRight - deltaLeft)),
					this.frame.Height + (int)((double)i * (deltaBottom - deltaTop)));
				animationFrames.Add(frame);
			}

			// The exact target is appended last, so the animation ends on finalFrame whatever the
			// rounding of the steps. Valid frame indexes are 0 to animationSpeed.
			animationFrames.Add(finalFrame);
		}

		//checks whether the contents of the snapshot contain the point specified
		public bool Contains(Point pt)
		{
			// Hit testing uses the frame most recently drawn or set as the start of a transition.
			return this.frame.Contains(pt);
		}

		/* Draw Background */
		public void Draw(Graphics g, int frameNumber)
		{
			// frameNumber must lie in 0..animationSpeed of the last CalculateTransition. The drawn
			// frame is stored so a later transition starts from it.
			Rectangle frame = (Rectangle)animationFrames[frameNumber];
			ImageAttributes atts = new ImageAttributes();
			g.DrawImage(this.bitmap, frame, 0, 0, this.bitmap.Width, this.bitmap.Height, GraphicsUnit.Pixel, atts);
			atts.Dispose();
			this.frame = frame;
		}
	}

	/// <summary>
	/// Fields are serialized in this order as the info header of the BMP file.
	/// </summary>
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
	
		public BITMAPINFO()
		{
		}
	}

	//various methods that wrap around C++ code
	//and add some additional functionality
	public class DrawingWrapper
	{
		/// <summary>
		/// Creates a bitmap from scratch given image width, image height, image data (pixelmap) 
		/// and <see cref="BITMAPINFO"/> header.
		/// </summary>
		/// <remarks>
		/// https://msdn.microsoft.com/en-us/library/ms532290.aspx
		/// </remarks>
		public static byte[] CreateBitmap(int width, int height, byte[] bitmapData, BITMAPINFO bi)
		{
			// Odd widths are rejected before anything is allocated.
			if ( (width & 1) == 1 )
				throw new System.ArgumentException("Width must be an even number");

			//file size
			//BMP file header size (14 bytes) - 2 bytes for biType + 4 bytes for bfSize + 2 bytes for bfReserved1 
			//+ 2 bytes for bfReserved2 + 4 bytes for bfOffBits = 14 bytes
			//then rows of 3 bytes a pixel, padded to a multiple of 4 bytes
			int ImageSize = 14 + Marshal.SizeOf(typeof(BITMAPINFO)) + ((width * 3 + 3) / 4 * 4) * height;
			byte[] data = new byte[ImageSize];

			//inserting data into file
			// Magic "BM" First two letters of the bitmap.
			BitConverter.GetBytes((short)0x4d42).CopyTo(data, 0);

			//offset 2: Size of the bitmap file
			BitConverter.GetBytes(ImageSize).CopyTo(data, 2);

			//offset 10: Address of pixel information
			int offset = 14 + Marshal.SizeOf(typeof(BITMAPINFO));
			// The pixels start right after the 14-byte file header and the info header.
			BitConverter.GetBytes(offset).CopyTo(data, 10);
	
			// BITMAPINFO header
			byte[] bmiheader = GetBytes(bi);
			Buffer.BlockCopy(bmiheader, 0, data, 14, bmiheader.Length);

			// Bitmap data
			Buffer.BlockCopy(bitmapData, 0, data, offset, Math.Min(bitmapData.Length,bi.biSizeImage));
			return data;
		}

		/// <summary>
		/// Keeps the top 5 bits of each channel. For example, (255, 128, 0) gives 31&lt;&lt;10 |
		/// 16&lt;&lt;5 | 0 = 0x7E00.
		/// </summary>
		public static short MakeRGB555(byte r, byte g, byte b)
		{
			return (short)(  ((r >> 3) << 10) | ((g >> 3) << 5) | (b >> 3)  );
		}

		public static void MakeRGB555(ref byte r, ref byte g, ref byte b, ref short mc)
		{
			mc = (short)(  ((r >> 3) << 10) | ((g >> 3) << 5) | (b >> 3)  );
		}

		public static short MakeRGB555(Color c)
		{
			return MakeRGB555(c.R, c.G, c.B);
		}

		public static Color FromRGB555(short s)
		{
			byte[] c1 = FromRGB555ToBytes(s);
			return Color.FromArgb(c1[0], c1[1], c1[2]);
		}

		/// <summary>
		/// The (byte) casts drop the higher channels and the low 3 bits come back as zero. For
		/// example, 0x7E00 gives 248, 128, 0.
		/// </summary>
		public static byte[] FromRGB555ToBytes(short s)
		{
			byte[] colour = new byte[3];
			colour[0] = (byte)((s >> 10) << 3);
			colour[1] = (byte)((s >>  5) << 3);
			colour[2] = (byte)( s        << 3);
			return colour;
		}

		public static void FromRGB555ToBytes(ref short s, ref byte[] b)
		{
			b[0] = (byte)((s >> 10) << 3);
			b[1] = (byte)((s >> 5) << 3);
			b[2] = (byte)(s << 3);
		}

		public static int[] FromRGB555ToInts(short s)
		{
			int[] colour = new int[3];
			colour[0] = (byte)((s >> 10) << 3);
			colour[1] = (byte)((s >>  5) << 3);
			colour[2] = (byte)( s        << 3);
			return colour;
		}

		//used internally by 'CreateBitmap'
		private static byte[] GetBytes(object o)
		{
			int cb = Marshal.SizeOf(o.GetType());
            // 0x40 asks for zero-initialized memory. The buffer is freed once its contents are
            // copied into the array.
            IntPtr p = PlatformInvoke.CoreDll.LocalAlloc(0x40, cb);
			Marshal.StructureToPtr(o, p, false);
			byte[] data = new byte[cb];
			Marshal.Copy(p, data, 0, cb);
            PlatformInvoke.CoreDll.LocalFree(p);
			return data;
		}

		//gets our bitmap header
		public static BITMAPINFO GetOurNiceBitmap(int width, int height)
		{
		
			BITMAPINFO bmpInfo = new BITMAPINFO();
			// biSize is the marshalled size of the header, which readers use to recognize its
			// layout.
			bmpInfo.biSize = Marshal.SizeOf(bmpInfo);
			bmpInfo.biBitCount = 24;							//per pixel (RGB)
			bmpInfo.biPlanes = 1;								//always 1
			bmpInfo.biWidth = width;
			bmpInfo.biHeight = height;
			bmpInfo.biXPelsPerMeter = 0xB12;					//not used
			bmpInfo.biYPelsPerMeter = 0xB12;					//not used
			bmpInfo.biSizeImage = bmpInfo.biWidth*bmpInfo.biHeight*bmpInfo.biBitCount / 8;
			bmpInfo.biClrUsed = 0;
			bmpInfo.biClrImportant = 0;
			bmpInfo.biCompression = 0;							//lossless (no compression)
			return bmpInfo;

		}
	}
}
