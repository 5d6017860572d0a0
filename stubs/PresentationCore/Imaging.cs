// Stand-in for WPF imaging (PresentationCore, Windows only): the members HvMgr.ByteToPngBase64 calls.
// Pixels are held and PNG-encoded by SixLabors.ImageSharp.
using System;
using System.Collections.Generic;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.PixelFormats;

namespace System.Windows.Media
{
    public struct PixelFormat
    {
    }

    public static class PixelFormats
    {
        /// <summary>The only format here: 16 bits a pixel, red in the high 5, green 6, blue the low 5.</summary>
        public static PixelFormat Bgr565 => new PixelFormat();
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapPalette
    {
    }

    public class BitmapSource
    {
        internal Image<Bgr565> Image;

        /// <summary>
        /// This stub ignores the pixel format, dpi and palette arguments and always reads 2-byte
        /// Bgr565 pixels from a byte array, unlike WPF, which honours the given format and dpi.
        /// </summary>
        public static BitmapSource Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette, Array pixels, int stride)
        {
            var image = new Image<Bgr565>(pixelWidth, pixelHeight);
            byte[] bytes = (byte[])pixels;
            for (int y = 0; y < pixelHeight; y++)
            {
                Span<byte> row = bytes.AsSpan(y * stride, pixelWidth * 2);
                Runtime.InteropServices.MemoryMarshal.Cast<byte, Bgr565>(row).CopyTo(image.DangerousGetPixelRowMemory(y).Span);
            }
            return new BitmapSource { Image = image };
        }
    }

    public class BitmapFrame : BitmapSource
    {
        public static BitmapFrame Create(BitmapSource source)
        {
            return new BitmapFrame { Image = source.Image };
        }
    }

    public class PngBitmapEncoder
    {
        public IList<BitmapFrame> Frames { get; } = new List<BitmapFrame>();

        public void Save(Stream stream)
        {
            Frames[0].Image.SaveAsPng(stream);
        }
    }
}
