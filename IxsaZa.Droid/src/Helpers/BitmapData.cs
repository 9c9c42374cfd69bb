using System.Collections;

namespace IxsaZa.Droid.Helpers
{
    /// <summary>
    /// A 1-bit image: one dot per pixel, row by row, true for black.
    /// </summary>
    public class BitmapData
    {
        public BitArray Dots { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
