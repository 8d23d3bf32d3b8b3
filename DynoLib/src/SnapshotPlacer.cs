/*
 * Splits the screen into a grid of equal cells, one per snapshot. The row and column counts come
 * from fixed thresholds on the item count, and cells fill left to right, then top to bottom.
 */
using System.Drawing;

namespace DynoLib
{
    /// <summary>
    /// Provides rectangles for showing all snapshots that *should* fit the current resolution.
    /// </summary>
    public class SnapshotPlacer
    {
        /// <summary>
        /// For 5 items on a 480 by 640 screen there are 2 rows and 3 columns, giving 160 by 320
        /// cells at x 0, 160 and 320 on the first row, then x 0 and 160 on the second. Zero items
        /// gives an empty array.
        /// </summary>
        public static Rectangle[] GetPlacements(int numItems, int screenWidth, int screenHeight)
        {
            int rows = getRows(numItems, screenWidth, screenHeight);
            int cols = getColumns(numItems, screenWidth, screenHeight);

            // Integer division drops any remainder, which leaves a strip of unused pixels at the
            // right or bottom edge.
            int width = screenWidth / cols;
            int height = screenHeight / rows;

            Rectangle[] rects = new Rectangle[numItems];

            int x = 0;
            int y = 0;

            for (int i = 0; i < numItems; i++)
            {
                rects[i] = new Rectangle(width * x++, height * y, width, height);

                if (x == cols)
                {
                    x = 0;
                    y++;
                }
            }

            return rects;
        }

        /// <summary>
        /// The width and height arguments don't affect the result. For up to 32 items, the rows
        /// from here times the columns from getColumns are at least numItems.
        /// </summary>
        public static int getRows(int numItems, int width, int height)
        {
            if (numItems < 2)
                return 1;

            if (numItems < 7)
                return 2;

            if (numItems < 19)
                return 3;

            return 4;
        }

        public static int getColumns(int numItems, int width, int height)
        {
            if (numItems < 3)
                return 1;

            if (numItems < 5)
                return 2;

            if (numItems < 10)
                return 3;

            if (numItems < 13)
                return 4;

            if (numItems < 16)
                return 5;

            if (numItems < 25)
                return 6;

            if (numItems < 29)
                return 7;

            return 8;
        }
    }
}
