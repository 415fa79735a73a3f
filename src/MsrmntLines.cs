/*
 * Builds the line-weight pictures for a DevExpress image combo box. LineWidths holds the weights
 * offered, and only its positive entries get a drawn line image. One extra text image marks the
 * invisible line type. BuildLineWeights draws every image at LineWidth by LineHeight pixels, and
 * its combo-box overload binds each image to an item whose value is the image's Tag.
 * GetMaxLineWidth and GetNextLineWidth read the same array.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using Extensions;


namespace valleNia
{
    public static class MsrmntLines
    {
        
        /// <summary>
        /// BuildLineWeights and GetMaxLineWidth skip the negative entries, but GetNextLineWidth can
        /// return their absolute value.
        /// </summary>
        public static int[] LineWidths = new int[] { 35, 40, 50, 60, 70, 80, 90, 100, 120, 140, 158,-200,-211 };
        public static int LineWidth = 150;
        public static int LineHeight = 16;
        
        public static int GetMaxLineWidth()
        {
            // Starting at 0 means negative entries never win, so with the current array the result
            // is 158.
            int lW = 0;
            for (int i = 0; i < LineWidths.Length; i++)
                lW = Math.Max(lW, LineWidths[i]);
            return lW;
        }
        public static int GetNextLineWidth(int lineWidth)
        {
            const int step = 2;  
         
            // Returns the entry two places further on, as a positive number: 35 gives 50, and 158
            // gives 211. A width not in the array, or one of the last two entries, gives 211, the
            // absolute value of the last entry.
            for (int i = 0; i < LineWidths.Length; i++)
                if (LineWidths[i] == lineWidth)
                {
                    if (i < LineWidths.Length - step)
                        return Math.Abs(LineWidths[i + step]);
                }

            return Math.Abs(LineWidths[LineWidths.Length - 1]);
        }

        private static Bitmap GenerateLineImage(int width, int height, float lineWeight)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.FillRectangle(System.Drawing.Brushes.White, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                using (Pen pen = new Pen(Color.Black, lineWeight))
                    graphics.DrawLine(pen, 10, bitmap.Height / 2, bitmap.Width - 10, bitmap.Height / 2);
            }
            return bitmap;
        }

        public static ImageCollection BuildLineWeights()
        {
            ImageCollection images = new ImageCollection();

            images.ImageSize = new Size(LineWidth, LineHeight);
            Bitmap img;
            for (int i = 0; i < LineWidths.Length; i++)
            {
                int w=LineWidths[i];
                if (w > 0)
                {
                    // The pen weight is a twentieth of the width value; for example, 100 gives 5
                    // pixels.
                    img = GenerateLineImage(LineWidth, LineHeight, w * 0.05f);
                    // The Tag carries the width, so the combo-box overload can use it as the item
                    // value.
                    img.Tag = w;
                    images.AddImage(img, string.Format("img{0}", w));
                }
            }

            img = GetStrImage(ILStandardLIB.ilStandardLIB.RsrcMngr.GetStrRsrc("Invisible"), LineWidth, LineHeight) as Bitmap;
            img.Tag = vdLayerExt.NonVisibleLineTypeId;
            images.AddImage(img, string.Format("img{0}", vdLayerExt.NonVisibleLineTypeId));

            return images;
        }
        public static ImageCollection BuildLineWeights(RepositoryItemImageComboBox riLineWeights)
        {
            riLineWeights.Items.Clear();
            ImageCollection images=BuildLineWeights();

            for (int i = 0; i < images.Images.Count; i++)
            {
                // Each item's value is its image's Tag and its image index is i, so items and
                // images stay in the same order.
                int val = Convert.ToInt32(images.Images[i].Tag);
                riLineWeights.Items.Add(new ImageComboBoxItem("", val, i));
            }
            riLineWeights.SmallImages = images;
            // One drop-down row per image shows the whole list without scrolling.
            riLineWeights.DropDownRows = images.Images.Count;
            return images;

        }

        public static Image GetStrImage(string str, int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                Font stringFont = new Font("Tahoma", 8, FontStyle.Bold, GraphicsUnit.Point, ((byte)(1)));
                SolidBrush stringBrush = new SolidBrush(Color.Black);
                StringFormat sf = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                var destinationRectangle = new RectangleF(0, 0, bitmap.Width, bitmap.Height);

                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                graphics.DrawString(str, stringFont, stringBrush, destinationRectangle, sf);
                graphics.Flush();
                // The font, brush and format are disposed here; the bitmap itself goes back to the
                // caller.
                stringFont.Dispose(); stringBrush.Dispose(); sf.Dispose();
            }
            return bitmap;
        }
    }




}
