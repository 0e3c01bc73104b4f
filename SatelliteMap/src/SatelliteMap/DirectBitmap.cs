using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SatelliteMap
{
    /// <summary>
    /// A Bitmap whose pixels are the Bits array itself: row-major 32-bit ARGB, Width x Height.
    /// What is written into Bits shows when the Bitmap is drawn.
    /// </summary>
    public class DirectBitmap : IDisposable
    {
        public Bitmap Bitmap { get; private set; }
        public int[] Bits { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        private GCHandle bitsHandle;

        public DirectBitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Bits = new int[width * height];
            // Pinned, so the Bitmap can point at the array for its whole life.
            bitsHandle = GCHandle.Alloc(Bits, GCHandleType.Pinned);
            Bitmap = new Bitmap(width, height, width * 4, PixelFormat.Format32bppArgb, bitsHandle.AddrOfPinnedObject());
        }

        public void Dispose()
        {
            Bitmap.Dispose();
            bitsHandle.Free();
        }
    }
}
