using System.IO;

namespace JalvoRia.ExcelCreator
{
	public static class Tools
	{
		/// <summary>
		/// 0x00BBGGRR to 0xRRGGBB.
		/// </summary>
		public static int GetColorRGB(int color)
		{
			return ((color & 0xFF) << 16) | (color & 0xFF00) | ((color >> 16) & 0xFF);
		}

		/// <summary>
		/// A new, unused file name in folder.
		/// </summary>
		public static void GetRandomFileName(string folder, string prefix, string extension, out string fileName)
		{
			do
			{
				fileName = Path.Combine(folder, prefix + Path.GetFileNameWithoutExtension(Path.GetRandomFileName()) + "." + extension.TrimStart('.'));
			}
			while (File.Exists(fileName));
		}
	}
}
