using System;

namespace JalvoRia.ExcelCreator
{
	public static class Tools
	{
		/// <summary>
		/// 0x00BBGGRR to 0xRRGGBB.
		/// </summary>
		public static int GetColorRGB(int color) { throw new NotImplementedException(); }

		/// <summary>
		/// A new, unused file name in folder.
		/// </summary>
		public static void GetRandomFileName(string folder, string prefix, string extension, out string fileName) { throw new NotImplementedException(); }
	}
}
