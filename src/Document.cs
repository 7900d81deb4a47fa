using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using JalvoRia.ExcelCreator.Xls;
using JalvoRia.ExcelCreator.Xlsx;
using JalvoRia.ExcelCreatorShared;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Reads a workbook into ViewData, one per sheet, and keeps each cell's record in its own
	/// stream.
	/// </summary>
	public class Document : IDisposable
	{
		public static string TemporaryPath;

		private string name;
		private StreamMode streamMode;
		private List<ViewData> viewData = new List<ViewData>();

		public Document(string name, StreamMode streamMode)
		{
			this.name = name;
			this.streamMode = streamMode;
		}

		public ExcelFileType ExcelFileType { get; set; }
		public List<ViewData> ViewData { get { return viewData; } }

		public bool DoubleMode { get; set; }
		public string PdfTitle { get; set; }
		public string PdfAuthor { get; set; }
		public string PdfSubject { get; set; }
		public string PdfApplication { get; set; }
		public string PdfProducer { get; set; }
		public ImageType PdfImageType { get; set; }
		public string[] PdfEmbedFonts { get; set; }
		public int PdfQuality { get; set; }
		public int PdfPatternQuality { get; set; }
		public string PdfOwnerPassword { get; set; }
		public string PdfUserPassword { get; set; }
		public PdfEncryptionType PdfEncryptionType { get; set; }
		public PdfPermit PdfPermit { get; set; }
		public string[][] PdfEUDCFiles { get; set; }
		public bool PdfIsReplaceYenSign { get; set; }
		public bool PdfIsRegacyFontStyle { get; set; }
		public bool PdfApplyPrintArea { get; set; }
		public bool ApplyPrintTitle { get; set; }
		public bool ApplyFormula { get; set; }
		public Point LimitCellPosition { get; set; } = new Point(-1, -1);

		public int SetViewData(string fileName) { throw new NotImplementedException(); }
		public int SetViewData(XlsCore core) { throw new NotImplementedException(); }
		public int SetViewData(XlsxCore core) { throw new NotImplementedException(); }
		public int SetViewData(XlsCore core, bool allSheets, int sheetOffset) { throw new NotImplementedException(); }
		public int SetViewData(XlsxCore core, bool allSheets, int sheetOffset) { throw new NotImplementedException(); }
		public int SetViewData(XlsCore core, bool allSheets, int sheetOffset, string[] sheetNames) { throw new NotImplementedException(); }
		public int SetViewData(XlsxCore core, bool allSheets, int sheetOffset, string[] sheetNames) { throw new NotImplementedException(); }

		public long Seek(long offset, SeekOrigin origin) { throw new NotImplementedException(); }
		public void Read(ref int value) { throw new NotImplementedException(); }
		public int GetTextInfoCount() { throw new NotImplementedException(); }
		public void ReadTextInfo(TextInfo[] textInfo) { throw new NotImplementedException(); }
		public Color GetPalette(int index) { throw new NotImplementedException(); }

		/// <summary>
		/// Closes the source workbook only; the records stay readable until Dispose.
		/// </summary>
		public void Close() { throw new NotImplementedException(); }

		public void Dispose() { throw new NotImplementedException(); }
	}
}
