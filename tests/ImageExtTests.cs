/*
 * Checks two bitmap extension helpers. ToByteArray is tested by encoding a bitmap as PNG and
 * decoding the bytes back to compare its size and one pixel. ResizeImage is tested by fitting an
 * all-black source into a target rectangle and probing the centre and the margin bands for black
 * and white.
 */
using System.Drawing;
using System.Drawing.Imaging;
using valleNia;
using Xunit;

namespace valleNia.Tests
{
    public class ImageExtTests
    {
        [Fact]
        public void ToByteArrayRoundTripsThePixels()
        {
            using (var bmp = new Bitmap(4, 3))
            {
                bmp.SetPixel(1, 2, Color.FromArgb(255, 10, 20, 30));
                byte[] data = bmp.ToByteArray(ImageFormat.Png);
                using (var back = new Bitmap(new System.IO.MemoryStream(data)))
                {
                    Assert.Equal(new Size(4, 3), back.Size);
                    // Colours are compared through ToArgb because Color equality also weighs
                    // whether a colour is named, so two equal values could still differ.
                    Assert.Equal(Color.FromArgb(255, 10, 20, 30).ToArgb(), back.GetPixel(1, 2).ToArgb());
                }
            }
        }

        [Theory]
        [InlineData(200, 100, 100, 50, 0)]   // landscape: full width, centred vertically
        [InlineData(100, 200, 100, 0, 50)]   // portrait: full height, centred horizontally
        [InlineData(200, 100, 300, 0, 50)]   // landscape into a wider target: full height
        public void ResizeImageKeepsAspectAndCentres(int w, int h, int dw, int whiteRows, int whiteCols)
        {
            using (var src = new Bitmap(w, h))
            {
                // A new bitmap starts fully transparent, so clearing it to black lets the fitted
                // image be told apart from the white margins.
                using (var g = Graphics.FromImage(src)) g.Clear(Color.Black);
                using (var res = src.ResizeImage(new RectangleF(0, 0, dw, 100)))
                {
                    Assert.Equal(new Size(dw, 100), res.Size);
                    // the band outside the fitted image stays white, the centre is the image
                    Assert.Equal(Color.White.ToArgb(), res.GetPixel(whiteCols > 0 ? 5 : dw / 2, whiteRows > 0 ? 5 : 50).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), res.GetPixel(dw / 2, 50).ToArgb());
                    // In the third case a 200x100 source fills the full 100-pixel height of a
                    // 300-wide target, which leaves 50 white columns each side, so x=5 and x=294
                    // fall in the bands.
                    Assert.Equal(Color.White.ToArgb(), res.GetPixel(whiteCols > 0 ? dw - 6 : dw / 2, whiteRows > 0 ? 94 : 50).ToArgb());
                }
            }
        }
    }
}
