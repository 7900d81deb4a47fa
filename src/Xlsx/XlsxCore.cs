using System.IO;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;

namespace JalvoRia.ExcelCreator.Xlsx
{
	/// <summary>
	/// A workbook in the .xlsx format with a current sheet.
	/// </summary>
	public class XlsxCore
	{
		/// <summary>the workbook, read into memory; Document reads it</summary>
		internal IWorkbook Workbook;
		/// <summary>the current sheet's index</summary>
		internal int SheetIndex;

		public XlsxCore(string fileName)
		{
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				this.Workbook = new XSSFWorkbook(stream);
			}
		}

		public string SheetName
		{
			get { return this.Workbook.GetSheetName(this.SheetIndex); }
			set
			{
				int index = this.Workbook.GetSheetIndex(value);
				if (index >= 0)
				{
					this.SheetIndex = index;
				}
			}
		}
	}
}
