using System;
using System.Drawing;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// A picture's bytes with their format, decoded on demand.
	/// </summary>
	public class ImageBinary
	{
		public ImageBinary(byte[] data, Type type) { throw new NotImplementedException(); }

		public Image ReadImage() { throw new NotImplementedException(); }

		public void CloseImage() { throw new NotImplementedException(); }
	}
}
