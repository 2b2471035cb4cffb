using UnityEngine;

namespace TileEditor
{
    class BitmapData
    {
        /// <summary>
        /// The height of the graphic.
        /// </summary>
        public int height;
        /// <summary>
        /// The width of the graphic.
        /// </summary>
        public int width;

        private Color[] pixels;

        /// <summary>
        /// Contains the original graphic's pixel data.
        /// </summary>
        /// <param name="texture">Texture2D data to analyze.</param>
        public BitmapData(Texture2D texture)
        {
            height = texture.height;
            width = texture.width;
            // GetPixels lays rows out left to right, bottom to top, so y 0 is the bottom row.
            pixels = texture.GetPixels();
        }

        /// <summary>
        /// Get the pixel color at row 'y' and column 'x' of the image.
        /// </summary>
        /// <param name="x">The column of the pixel's location in the graphic.</param>
        /// <param name="y">The row of the pixel's location in the graphic.</param>
        public Color getPixelColor(int x, int y)
        {
            // Out-of-range coordinates clamp to the nearest edge instead of throwing; e.g. on a
            // 4x3 image, (7, -2) reads (3, 0), index 3.
            if (x >= width)
                x = width - 1;
            if (y >= height)
                y = height - 1;
            if (x < 0)
                x = 0;
            if (y < 0)
                y = 0;
            return pixels[y * width + x];
        }
    }
}
