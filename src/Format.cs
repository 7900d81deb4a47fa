using System;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Formats values, number-format colours and header and footer strings as Excel does.
	/// </summary>
	public static class Format
	{
		public static string FormatString(string value, double valueOnly, string formatCode, int ifmt, ref int formatType, ref bool isDate, bool useMarker) { throw new NotImplementedException(); }

		public static int GetFormatColor(string section) { throw new NotImplementedException(); }

		public static TextInfo[] FormatHeaderFooterString(string source, int section, int page, int pages, string sheetName) { throw new NotImplementedException(); }
	}
}
