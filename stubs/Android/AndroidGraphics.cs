// Stands in for Mono.Android's Android.Graphics and Android.Graphics.Drawables: bitmaps are
// decoded and encoded with the managed StbImageSharp/StbImageWriteSharp codecs.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace Android.Graphics
{
    /// <summary>An RGBA pixel buffer.</summary>
    public class Bitmap : Java.Lang.Object
    {
        byte[] _pixels;

        internal Bitmap(byte[] pixels, int width, int height)
        {
            _pixels = pixels;
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public bool IsRecycled => _pixels == null;

        public void Recycle()
        {
            _pixels = null;
        }

        /// <summary>Scales by nearest neighbour; the source itself comes back when the size is unchanged.</summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
            {
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            }
            // The filter argument is ignored; Android samples bilinearly when it is true.
            if (dstWidth == src.Width && dstHeight == src.Height)
            {
                return src;
            }
            var source = src.Pixels;
            var pixels = new byte[dstWidth * dstHeight * 4];
            for (var y = 0; y < dstHeight; y++)
            {
                var sy = y * src.Height / dstHeight;
                for (var x = 0; x < dstWidth; x++)
                {
                    var sx = x * src.Width / dstWidth;
                    Buffer.BlockCopy(source, (sy * src.Width + sx) * 4, pixels, (y * dstWidth + x) * 4, 4);
                }
            }
            return new Bitmap(pixels, dstWidth, dstHeight);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // The format is not read and JPEG is always written, since Jpeg is the only format
            // defined here.
            new ImageWriter().WriteJpg(Pixels, Width, Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return true;
        }

        byte[] Pixels => _pixels ?? throw new Java.Lang.IllegalStateException("Can't use a recycled bitmap");

        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat()
            {
            }

            public static CompressFormat Jpeg { get; } = new CompressFormat();
        }
    }

    public static class BitmapFactory
    {
        /// <summary>Decodes JPEG, PNG, BMP or GIF data; null when the data is no image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            try
            {
                var bytes = new byte[length];
                Array.Copy(data, offset, bytes, 0, length);
                var image = ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                return new Bitmap(image.Data, image.Width, image.Height);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public struct Color
    {
        readonly int _argb;

        public Color(byte r, byte g, byte b, byte a)
        {
            _argb = a << 24 | r << 16 | g << 8 | b;
        }

        public static implicit operator int(Color color) => color._argb;
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }

    public class BitmapDrawable : Drawable
    {
        /// <summary>
        /// The bitmap is not kept, so this drawable carries no image, unlike Android's, which holds
        /// and draws it.
        /// </summary>
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap)
        {
        }
    }

    /// <summary>A shape; colours are not drawn on this device's text screen.</summary>
    public class GradientDrawable : Drawable
    {
        public void SetColor(int argb)
        {
        }
    }

    /// <summary>Drawables by view state; states are not drawn on this device's text screen.</summary>
    public class StateListDrawable : Drawable
    {
        public void AddState(int[] stateSet, Drawable drawable)
        {
        }
    }
}
