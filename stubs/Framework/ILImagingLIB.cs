// Stand-in for the maker's ILImagingLIB library (image filters): plain working replacement, written from src/'s callers.
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ILImagingLIB
{
    public static class ImagingFuncs
    {
        /// <summary>
        /// Black and white by luminance: a pixel whose luminance (0.299 R + 0.587 G + 0.114 B) is at
        /// least threshold becomes white, any other black; alpha is kept. With newBitmap the result is
        /// a new 32-bit bitmap and src is untouched, otherwise src is changed (it must be 32-bit ARGB)
        /// and returned.
        /// </summary>
        public static Bitmap ThresholdFilter(Bitmap src, int threshold, bool newBitmap)
        {
            Bitmap bmp = src;
            if (newBitmap || src.PixelFormat != PixelFormat.Format32bppArgb)
            {
                bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp)) g.DrawImage(src, 0, 0, src.Width, src.Height);
            }
            Rectangle rc = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData data = bmp.LockBits(rc, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                byte[] px = new byte[data.Stride * data.Height];
                Marshal.Copy(data.Scan0, px, 0, px.Length);
                for (int y = 0; y < data.Height; y++)
                    for (int x = 0; x < data.Width; x++)
                    {
                        int i = y * data.Stride + x * 4;   // B, G, R, A
                        byte v = 0.114 * px[i] + 0.587 * px[i + 1] + 0.299 * px[i + 2] >= threshold ? (byte)255 : (byte)0;
                        px[i] = px[i + 1] = px[i + 2] = v;
                    }
                Marshal.Copy(px, 0, data.Scan0, px.Length);
            }
            finally
            {
                bmp.UnlockBits(data);
            }
            return bmp;
        }
    }
}
