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
	}
}
