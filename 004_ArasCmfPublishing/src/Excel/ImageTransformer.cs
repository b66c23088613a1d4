/*
 * Fits an image of given pixel size inside a rectangle, keeping its aspect ratio, and centres it.
 * E.g. rect 200×100 and image 400×100 give ratio min(0.5, 1) = 0.5, size 200×50, offsets 0 and 25.
 */
using System;
using System.Drawing;

namespace Aras.Cmf.Publishing.Excel
{
    public static class ImageTransformer
    {
        public static TransformInfo Transform(long rectSizeX, long rectSizeY, int imageSizeX, int imageSizeY)
        {
            double ratioX = (double)rectSizeX / imageSizeX;
            double ratioY = (double)rectSizeY / imageSizeY;

            var ratio = Math.Min(ratioX, ratioY);

            // Truncating to int can leave one unit of slack, which then goes into the offsets.
            var newX = (int)(imageSizeX * ratio);
            var newY = (int)(imageSizeY * ratio);

            var offsetX = (rectSizeX - newX) / 2;
            var offsetY = (rectSizeY - newY) / 2;

            return new TransformInfo { OffsetX = offsetX, OffsetY = offsetY, Size = new Point(newX, newY) };
        }
    }

    /// <summary>
    /// Size.X is the scaled width and Size.Y the height; the offsets are measured from the
    /// rectangle's corner.
    /// </summary>
    public class TransformInfo {
        public long OffsetX { get; set; }
        public long OffsetY { get; set; }
        public Point Size { get; set; }
    }
}
