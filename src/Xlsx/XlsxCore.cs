using System;

namespace JalvoRia.ExcelCreator.Xlsx
{
	/// <summary>
	/// A workbook in the .xlsx format with a current sheet.
	/// </summary>
	public class XlsxCore
	{
		public XlsxCore(string fileName) { throw new NotImplementedException(); }

		public string SheetName
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
	}
}
