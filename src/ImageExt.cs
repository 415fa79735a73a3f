namespace valleNia
{
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Imaging;
	using System.IO;

	public static class ImageExt
	{
		/// <summary>
		/// Serialises the image in the given format into a new byte array.
		/// </summary>
		public static byte[] ToByteArray(this Image image, ImageFormat format)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				image.Save(ms, format);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Fits the source into the target size while keeping its aspect ratio, centred on a white
		/// background.
		/// </summary>
		public static Bitmap ResizeImage(this Bitmap source, RectangleF destinationBounds)
		{
			RectangleF bounds = new RectangleF(0, 0, source.Width, source.Height);

			// The destination size is truncated to whole pixels, and the X and Y of
			// destinationBounds are not used for the drawn image.
			Bitmap bitmap = new Bitmap((int)destinationBounds.Width, (int)destinationBounds.Height);

			Graphics graphicsHandle = Graphics.FromImage(bitmap);
			graphicsHandle.InterpolationMode = InterpolationMode.HighQualityBicubic;
			// Clean up the image, fill with white
			using (SolidBrush white = new SolidBrush(Color.White))
				graphicsHandle.FillRectangle(white, destinationBounds);

			float ratio;
			float newWidth;
			float newHeight;
			
			// A source with zero height gives infinity or NaN here.
			var imgRatio = (float)source.Width / source.Height;

			//Wider than the target
			if (imgRatio >= destinationBounds.Width / destinationBounds.Height)
			{
				// A wider source scales to the full width. For example, 200x100 into 100x100 gives
				// ratio 0.5 and height 50, drawn at y 25.
				ratio = destinationBounds.Width / bounds.Width;
				newWidth = destinationBounds.Width;
				newHeight = bounds.Height * ratio;
				float y = destinationBounds.Height - newHeight;
				graphicsHandle.DrawImage(source, 0, y / 2, destinationBounds.Width, newHeight);
			}
			//Narrower than the target
			else
			{
				// A narrower source scales to the full height. For example, 100x200 into 100x100
				// gives width 50, drawn at x 25.
				ratio = destinationBounds.Height / bounds.Height;
				newWidth = bounds.Width * ratio;
				newHeight = destinationBounds.Height;
				float x = destinationBounds.Width - newWidth;
				graphicsHandle.DrawImage(source, x / 2, 0, newWidth, destinationBounds.Height);
			}

			graphicsHandle.Dispose();
			return bitmap;
		}
	}
} 
