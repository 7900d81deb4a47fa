using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using JalvoRia.ExcelCreator.Xls;
using JalvoRia.ExcelCreator.Xlsx;
using JalvoRia.ExcelCreatorShared;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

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
		/// <summary>the cell records (see SheetReader.WriteRecord)</summary>
		private MemoryStream records = new MemoryStream();
		private BinaryReader reader;
		/// <summary>the file SetViewData(fileName) keeps open in ReadOnly mode</summary>
		private Stream source;
		/// <summary>the .xls file's own palette</summary>
		private HSSFPalette palette;

		public Document(string name, StreamMode streamMode)
		{
			this.name = name;
			this.streamMode = streamMode;
			this.reader = new BinaryReader(this.records, Encoding.UTF8);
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

		/// <summary>
		/// Every sheet of the file, read as ExcelFileType says; 0 when the file is missing,
		/// unreadable or of the other format.
		/// </summary>
		public int SetViewData(string fileName)
		{
			Close();
			try
			{
				Stream stream;
				if (this.streamMode == StreamMode.ReadOnly)
				{
					stream = this.source = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				else
				{
					stream = new MemoryStream(File.ReadAllBytes(fileName));
				}
				IWorkbook workbook = this.ExcelFileType == ExcelFileType.Excel2007 ? (IWorkbook)new XSSFWorkbook(stream) : new HSSFWorkbook(stream);
				return Load(workbook, 0, true, 0, null);
			}
			catch
			{
				this.viewData.Clear();
				return 0;
			}
		}

		public int SetViewData(XlsCore core) { return SetViewData(core, false, 0, null); }
		public int SetViewData(XlsxCore core) { return SetViewData(core, false, 0, null); }
		public int SetViewData(XlsCore core, bool allSheets, int sheetOffset) { return SetViewData(core, allSheets, sheetOffset, null); }
		public int SetViewData(XlsxCore core, bool allSheets, int sheetOffset) { return SetViewData(core, allSheets, sheetOffset, null); }
		public int SetViewData(XlsCore core, bool allSheets, int sheetOffset, string[] sheetNames) { return Load(core.Workbook, core.SheetIndex, allSheets, sheetOffset, sheetNames); }
		public int SetViewData(XlsxCore core, bool allSheets, int sheetOffset, string[] sheetNames) { return Load(core.Workbook, core.SheetIndex, allSheets, sheetOffset, sheetNames); }

		/// <summary>
		/// Replaces ViewData with the current sheet, or with allSheets every sheet from
		/// sheetOffset on (only the current one and those named in sheetNames when given).
		/// </summary>
		private int Load(IWorkbook workbook, int current, bool allSheets, int sheetOffset, string[] sheetNames)
		{
			this.viewData.Clear();
			this.records.SetLength(0);
			this.palette = workbook is HSSFWorkbook ? ((HSSFWorkbook)workbook).GetCustomPalette() : null;
			IFormulaEvaluator evaluator = workbook.GetCreationHelper().CreateFormulaEvaluator();
			BinaryWriter writer = new BinaryWriter(this.records, Encoding.UTF8);
			for (int i = 0; i < workbook.NumberOfSheets; i++)
			{
				string sheetName = workbook.GetSheetName(i);
				if (allSheets ? i >= sheetOffset && (sheetNames == null || i == current || Array.Exists(sheetNames, n => string.Compare(n, sheetName, true) == 0)) : i == current)
				{
					this.viewData.Add(new SheetReader(this, workbook.GetSheetAt(i), evaluator, writer).Read());
				}
			}
			writer.Flush();
			return this.viewData.Count;
		}

		public long Seek(long offset, SeekOrigin origin)
		{
			return this.records.Seek(offset, origin);
		}

		public void Read(ref int value)
		{
			value = this.reader.ReadInt32();
		}

		public int GetTextInfoCount()
		{
			return this.reader.ReadInt32();
		}

		public void ReadTextInfo(TextInfo[] textInfo)
		{
			for (int i = 0; i < textInfo.Length; i++)
			{
				TextInfo t = textInfo[i] = textInfo[i] ?? new TextInfo();
				t.text = this.reader.ReadString();
				t.fontName = this.reader.ReadString();
				t.fontPoint = this.reader.ReadDouble();
				t.fontStyle = this.reader.ReadInt32();
				t.fontULine = this.reader.ReadInt32();
				t.fontColor = this.reader.ReadInt32();
			}
		}

		/// <summary>
		/// Palette colour index: the .xls file's own palette, otherwise Excel's default one.
		/// Automatic colours (64, 0x7FFF) are black, 65 (window background) white.
		/// </summary>
		public Color GetPalette(int index)
		{
			index = index >= 0 && index < 8 ? index + 8 : index;
			HSSFColor color = this.palette == null || this.ExcelFileType == ExcelFileType.Excel2007 ? null : this.palette.GetColor((short)index);
			if (color == null && !HSSFColor.GetIndexHash().TryGetValue(index, out color))
			{
				return index == 65 ? Color.White : Color.Black;
			}
			byte[] rgb = color.GetTriplet();
			return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
		}

		/// <summary>
		/// Closes the source workbook only; the records stay readable until Dispose.
		/// </summary>
		public void Close()
		{
			if (this.source != null)
			{
				this.source.Dispose();
				this.source = null;
			}
		}

		public void Dispose()
		{
			Close();
			this.records.Dispose();
		}
	}
}
