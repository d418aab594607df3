// A stand-in for Paint.NET, which is not here: an image's pixels and the render arguments that
// carry them.
using System.Drawing;

namespace PaintDotNet
{
    /// <summary>The pixels of an image, row by row.</summary>
    public sealed class Surface
    {
        private readonly Color[] _pixels;

        public Surface(int width, int height)
        {
            Width = width;
            Height = height;
            _pixels = new Color[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        public Color this[int x, int y]
        {
            get => _pixels[y * Width + x];
            set => _pixels[y * Width + x] = value;
        }

        /// <summary>
        /// Copies sourceRoi of source to this surface with its corner at dstOffset; what falls
        /// outside either surface is left out.
        /// </summary>
        public void CopySurface(Surface source, Point dstOffset, Rectangle sourceRoi)
        {
            Rectangle roi = Rectangle.Intersect(sourceRoi, new Rectangle(0, 0, source.Width, source.Height));
            for (int y = roi.Top; y < roi.Bottom; y++)
            {
                for (int x = roi.Left; x < roi.Right; x++)
                {
                    int dx = dstOffset.X + x - sourceRoi.X, dy = dstOffset.Y + y - sourceRoi.Y;
                    if (dx >= 0 && dy >= 0 && dx < Width && dy < Height)
                    {
                        this[dx, dy] = source[x, y];
                    }
                }
            }
        }
    }

    public sealed class RenderArgs
    {
        public RenderArgs(Surface surface) => Surface = surface;

        public Surface Surface { get; }
    }
}
