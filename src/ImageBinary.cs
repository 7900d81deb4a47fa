using System;
using System.Drawing;
using System.IO;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// A picture's bytes with their format, decoded on demand.
	/// </summary>
	public class ImageBinary
	{
		private readonly byte[] data;
		private Image image;

		/// <summary>
		/// The picture's format is read from its bytes when decoded; type names it for callers.
		/// </summary>
		public ImageBinary(byte[] data, Type type)
		{
			this.data = data;
		}

		/// <summary>
		/// The decoded picture (a Metafile for Emf and Wmf); the same one until CloseImage.
		/// </summary>
		public Image ReadImage()
		{
			if (this.image == null)
			{
				this.image = Image.FromStream(new MemoryStream(this.data));
			}
			return this.image;
		}

		public void CloseImage()
		{
			if (this.image != null)
			{
				this.image.Dispose();
				this.image = null;
			}
		}
	}
}
