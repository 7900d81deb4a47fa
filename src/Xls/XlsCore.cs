using System;

namespace JalvoRia.ExcelCreator.Xls
{
	/// <summary>
	/// A workbook in the binary .xls format with a current sheet.
	/// </summary>
	public class XlsCore
	{
		public XlsCore(string fileName) { throw new NotImplementedException(); }

		public string SheetName
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}
	}
}
