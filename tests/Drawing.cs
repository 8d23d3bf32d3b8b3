/*
 * Checks DynoLib's drawing helpers against hand-worked values: blending a bitmap or a colour onto
 * a plain bitmap made by Filled, RGB555 packing both ways, and SnapshotPlacer's grid for a 232 by
 * 316 area.
 */
using System.Drawing;
using DynoLib;
using Xunit;

namespace Dynamo3.Tests
{
	public class DrawingTests
	{
		static Bitmap Filled(int width, int height, Color colour)
		{
			Bitmap b = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(b))
				g.Clear(colour);
			return b;
		}

		[Fact]
		public void DrawAlphaBitmapBlendsInsideBothBitmaps()
		{
			Bitmap dest = Filled(6, 6, Color.FromArgb(0, 0, 100));
			Bitmap src = Filled(4, 4, Color.FromArgb(200, 100, 0));

			DrawingWrapper.DrawAlphaBitmap(dest, 2, 2, 10, 10, src, 0.7);

			// The source weighs 0.7 and the destination 0.3: red 0.7*200 = 140, green 0.7*100 =
			// 70, blue 0.3*100 = 30.
			Assert.Equal(Color.FromArgb(140, 70, 30), dest.GetPixel(3, 3));
			Assert.Equal(Color.FromArgb(0, 0, 100), dest.GetPixel(4, 4));
			Assert.Equal(Color.FromArgb(0, 0, 100), dest.GetPixel(1, 3));
		}

		[Fact]
		public void DrawAlphaRectangleBlendsOneColourClippedToTheBitmap()
		{
			Bitmap dest = Filled(4, 4, Color.FromArgb(100, 100, 100));

			// The rectangle spans x -2 to 1 and y 1 to 9, so it is clipped to columns 0-1 and rows
			// 1-3.
			DrawingWrapper.DrawAlphaRectangle(dest, -2, 1, 4, 9, Color.FromArgb(0, 0, 255), 0.3);

			// Here the colour takes 0.3: blue 0.3*255 + 0.7*100 = 146.5, expected as 147.
			Assert.Equal(Color.FromArgb(70, 70, 147), dest.GetPixel(1, 3));
			Assert.Equal(Color.FromArgb(100, 100, 100), dest.GetPixel(2, 3));
			Assert.Equal(Color.FromArgb(100, 100, 100), dest.GetPixel(0, 0));
		}

		[Fact]
		public void Rgb555KeepsTheTopFiveBitsOfEachChannel()
		{
			// Each channel keeps its top five bits, with red from bit 10: 31<<10 | 16<<5 | 0 =
			// 0x7E00.
			Assert.Equal(0x7E00, DrawingWrapper.MakeRGB555(Color.FromArgb(255, 128, 7)));
			short mc = 0;
			byte r = 8, g = 16, b = 255;
			DrawingWrapper.MakeRGB555(ref r, ref g, ref b, ref mc);
			Assert.Equal(0x045F, mc);

			Assert.Equal(Color.FromArgb(248, 128, 0), DrawingWrapper.FromRGB555(0x7E00));
			Assert.Equal(new[] { 248, 248, 248 }, DrawingWrapper.FromRGB555ToInts(0x7FFF));
			short s = 0x045F;
			byte[] bytes = new byte[3];
			DrawingWrapper.FromRGB555ToBytes(ref s, ref bytes);
			Assert.Equal(new byte[] { 8, 16, 248 }, bytes);
		}

		[Theory]
		[InlineData(1, 1, 1, 232, 316)]
		[InlineData(5, 2, 3, 77, 158)]
		[InlineData(13, 3, 5, 46, 105)]
		public void SnapshotPlacerTilesLeftToRightThenDown(int count, int rows, int columns, int width, int height)
		{
			// Five tiles give 3 columns and 2 rows, and cells of 232/3 = 77 by 316/2 = 158,
			// rounded down.
			Rectangle[] tiles = SnapshotPlacer.GetPlacements(count, 232, 316);

			Assert.Equal(rows, SnapshotPlacer.getRows(count, 232, 316));
			Assert.Equal(columns, SnapshotPlacer.getColumns(count, 232, 316));
			Assert.Equal(count, tiles.Length);
			Assert.Equal(new Rectangle(0, 0, width, height), tiles[0]);
			int last = count - 1;
			Assert.Equal(new Rectangle(last % columns * width, last / columns * height, width, height), tiles[last]);
		}
	}
}
