using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace JalvoRia.PDF.Objects
{
	/// <summary>
	/// A picture stored in a PDF.
	/// </summary>
	public class ImageObject
	{
		/// <summary>
		/// Bitmap stores the picture losslessly, Jpeg JPEG-compressed.
		/// </summary>
		public enum ImageType
		{
			Bitmap,
			Jpeg
		}

		/// <summary>
		/// The picture as PDFsharp stores it: PNG (lossless, with its transparency unless
		/// disableTransparent) or JPEG, both flattened onto white when opaque.
		/// </summary>
		internal static XImage Create(Image image, ImageType type, bool disableTransparent)
		{
			bool opaque = type == ImageType.Jpeg || disableTransparent;
			MemoryStream stream = new MemoryStream();
			using (Bitmap bitmap = new Bitmap(image.Width, image.Height, opaque ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					if (opaque)
					{
						g.Clear(Color.White);
					}
					g.DrawImage(image, 0, 0, image.Width, image.Height);
				}
				bitmap.Save(stream, type == ImageType.Jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
			}
			stream.Position = 0;
			return XImage.FromStream(stream);
		}
	}
}
