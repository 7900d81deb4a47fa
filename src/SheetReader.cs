/*
 * Turns one NPOI worksheet into a ViewData model and writes a binary record for each shown cell to
 * the Document's stream. Read drives everything. It registers the default font and style, then
 * reads page setup, which sets the print area and print titles that the bounds checks depend on.
 * It then gathers cells, merged ranges and pictures to find the used extent, and clips that extent
 * to the print area and the Document's cell limit. With the extent fixed, it sizes columns and
 * rows, writes cell records, spreads text over empty neighbours, and reads hyperlinks, validations
 * and conditional formats. Fonts and cell attributes are deduplicated into shared tables through
 * string keys. Each CellData keeps the stream offset of its record.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula;
using NPOI.SS.Formula.Eval;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.Util;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.UserModel.Extensions;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Reads one sheet (.xls or .xlsx) into a ViewData and writes each cell's record to the
	/// Document's stream: int attribute index; int 1 when text follows, else 0; then int run
	/// count and per run: text, font name, point size (double), style, underline, colour.
	/// </summary>
	internal class SheetReader
	{
		/// <summary>
		/// Entries are separated by ';', and each holds a paper-size code, a name, then width and
		/// height in millimetres. ReadPageSetup looks an entry up by its code.
		/// </summary>
		private static readonly string papers = "1,Letter,215.9,279.4;2,Letter Small,215.9,279.4;3,Tabloid,279.4,431.8;4,Ledger,431.8,279.4;5,Legal,215.9,355.6;6,Statement,139.7,215.9;7,Executive,184.2,266.7;8,A3,297,420;9,A4,210,297;10,A4 Small,210,297;11,A5,148,210;12,B4 (JIS),257,364;13,B5 (JIS),182,257;14,Folio,215.9,330.2;15,Quarto,215,275;16,10x14,254,355.6;17,11x17,279.4,431.8;18,Note,215.9,279.4;19,Envelope #9,98.4,225.4;20,Envelope #10,104.8,241.3;27,Envelope DL,110,220;28,Envelope C5,162,229;29,Envelope C3,324,458;30,Envelope C4,229,324;31,Envelope C6,114,162;34,Envelope B5,176,250;37,Envelope Monarch,98.4,190.5;43,Japanese Postcard,100,148;70,A6,105,148";

		/// <summary>
		/// Supplies the options (formula evaluation, print titles, print area, cell limit) and the
		/// palette used for .xlsx format colours.
		/// </summary>
		private Document document;
		private ISheet sheet;
		private IWorkbook workbook;
		private IFormulaEvaluator evaluator;
		/// <summary>
		/// Receives every cell record. Each CellData stores this stream's position at the moment
		/// its record starts.
		/// </summary>
		private BinaryWriter writer;
		/// <summary>
		/// Set once in the constructor. It selects between RGB colours and raw palette indexes, and
		/// between EMU and raw picture offsets.
		/// </summary>
		private bool xlsx;
		private ViewData data = new ViewData();
		/// <summary>
		/// Maps a joined description of every attribute field to an index in data.attrInfo, so that
		/// identical looks share one entry.
		/// </summary>
		private Dictionary<string, int> attrs = new Dictionary<string, int>();
		/// <summary>
		/// Maps a joined description of a font to an index in data.fontInfo.
		/// </summary>
		private Dictionary<string, int> fonts = new Dictionary<string, int>();
		/// <summary>attribute index by cell style index</summary>
		private Dictionary<short, int> styles = new Dictionary<short, int>();
		/// <summary>string cells that may run on over empty cells: cell, text, attribute</summary>
		private List<Tuple<CellData, string, int>> overflows = new List<Tuple<CellData, string, int>>();
		/// <summary>
		/// The style given to merged ranges that have no cell of their own. It is registered before
		/// any other style.
		/// </summary>
		private ICellStyle defaultStyle;
		/// <summary>last column and row read, inclusive</summary>
		private int maxCol = -1;
		/// <summary>
		/// Starts at -1, so a sheet with nothing in it gives empty width and height arrays.
		/// </summary>
		private int maxRow = -1;
		/// <summary>the print area when PdfApplyPrintArea, else null</summary>
		private CellRangeAddress area;
		/// <summary>maximum digit width of the default font in pixels</summary>
		private int digitWidth;

		/// <summary>
		/// The workbook is taken from the sheet. Whether it is .xlsx is judged by the sheet's
		/// concrete type.
		/// </summary>
		public SheetReader(Document document, ISheet sheet, IFormulaEvaluator evaluator, BinaryWriter writer)
		{
			this.document = document;
			this.sheet = sheet;
			this.workbook = sheet.Workbook;
			this.evaluator = evaluator;
			this.writer = writer;
			this.xlsx = sheet is XSSFSheet;
		}

		public ViewData Read()
		{
			ViewData d = this.data;
			d.sheetName = this.sheet.SheetName;
			IFont font = this.workbook.GetFontAt(0);
			FontInfo f = this.data.fontInfo[AddFont(font)];
			d.defFontName = f.fontName;
			d.defFontPoint = f.fontPoint;
			d.defFontStyle = f.fontStyle;
			d.defFontULine = f.fontULine;
			// In an .xls workbook, index 15 holds the default cell format when enough formats
			// exist; an .xlsx workbook uses index 0. This style is registered first, so if
			// attrInfo starts empty it becomes entry 0, the entry AddCell treats as unstyled.
			this.defaultStyle = this.workbook.GetCellStyleAt(!this.xlsx && this.workbook.NumCellStyles > 15 ? 15 : 0);
			AddAttr(this.defaultStyle);
			double px = f.fontPoint * 96 / 72;
			double ratio = f.fontName == "Calibri" ? 0.507 : f.fontName == "Arial" ? 0.556 : 0;
			// Calibri and Arial use fixed digit-to-height ratios; any other font uses half its
			// rounded pixel height. Calibri 11pt gives px 14.67, and 14.67 × 0.507 + 0.5 truncates
			// to 7. A 12pt font of another family gives 16 / 2 + 0.5, which is 8.
			this.digitWidth = ratio > 0 ? (int)(px * ratio + 0.5) : (int)((int)(px + 0.5) / 2.0 + 0.5);

			// Must run before the loops below, because it sets the print area and print titles
			// that Inside and Outside read.
			ReadPageSetup();
			List<ICell> cells = new List<ICell>();
			// Enumerating the sheet visits only rows and cells that physically exist. The cells
			// are kept so the record pass can run after the extent is final.
			foreach (IRow row in this.sheet)
			{
				foreach (ICell cell in row.Cells)
				{
					cells.Add(cell);
					Extend(cell.ColumnIndex, cell.RowIndex);
				}
			}
			List<CellRangeAddress> merges = this.sheet.MergedRegions;
			// Merged ranges and, in ReadPictures, picture anchors can reach past the last stored
			// cell, so they widen the extent too.
			merges.ForEach(m => Extend(m.LastColumn, m.LastRow));
			ReadPictures();
			if (this.area != null)
			{
				// A print area replaces the measured extent outright rather than clipping it.
				this.maxCol = this.area.LastColumn;
				this.maxRow = this.area.LastRow;
			}
			Point limit = this.document.LimitCellPosition;
			// A negative limit coordinate means no limit on that axis.
			this.maxCol = limit.X >= 0 ? Math.Min(this.maxCol, limit.X) : this.maxCol;
			this.maxRow = limit.Y >= 0 ? Math.Min(this.maxRow, limit.Y) : this.maxRow;
			// Pictures that start beyond the final extent are dropped. One that only ends beyond
			// it is kept.
			d.shapeInfo.RemoveAll(s => s.rect.X > this.maxCol || s.rect.Y > this.maxRow);
			d.shapeCount = d.shapeInfo.Count;

			// an .xlsx default width with a fraction is stored like a column's width; a whole one
			// (and .xls) is the base width in digits, which Excel pads and rounds up to 8 pixels
			double w = this.sheet.DefaultColumnWidth;
			// Whole width 8 with digitWidth 7: Math.Ceiling((8 × 7 + 5) / 8) × 8 gives
			// Math.Ceiling(7.625) × 8, which is 64 pixels.
			int defaultWidth = this.xlsx && w != Math.Floor(w) ? Pixels(w * 256) : (int)Math.Ceiling((w * this.digitWidth + 5) / 8) * 8;
			d.cellWidth = new int[this.maxCol + 1];
			for (int c = 0; c <= this.maxCol; c++)
			{
				double units = this.sheet.GetColumnWidth(c);
				// A hidden column, or one before the print area that is not a title column, gets
				// width 0. A column whose stored width equals the default in 1/256 units uses
				// defaultWidth.
				d.cellWidth[c] = this.sheet.IsColumnHidden(c) || Outside(c, this.area?.FirstColumn, d.printTitleColumns) ? 0 : units == w * 256 ? defaultWidth : Pixels(units);
			}
			d.cellHeight = new int[this.maxRow + 1];
			for (int r = 0; r <= this.maxRow; r++)
			{
				IRow row = this.sheet.GetRow(r);
				// Row heights are in twips, and 15 twips make one pixel at 96 dpi, so a 300-twip
				// row becomes 20 pixels. Missing rows use the sheet default.
				d.cellHeight[r] = row != null && row.ZeroHeight || Outside(r, this.area?.FirstRow, d.printTitleRows) ? 0 : (int)Math.Round((row == null ? this.sheet.DefaultRowHeight : row.Height) / 15.0);
			}

			// one cell per merged range, keyed by its first cell; the other cells of the range are skipped
			Dictionary<long, Rectangle> mergeStart = new Dictionary<long, Rectangle>();
			// Holds Key values of cells that are covered by a merge or that hold a written value.
			// Later cells and overflowing text must not take these places.
			HashSet<long> used = new HashSet<long>();
			List<Rectangle> mergeRects = new List<Rectangle>();
			foreach (CellRangeAddress m in merges)
			{
				if (Inside(m.FirstColumn, m.FirstRow))
				{
					// Width and Height hold the last column and last row, both inclusive, not
					// sizes; every rectangle in this reader follows that rule. Ranges that start
					// outside the shown area are skipped entirely.
					Rectangle rect = new Rectangle(m.FirstColumn, m.FirstRow, Math.Min(m.LastColumn, this.maxCol), Math.Min(m.LastRow, this.maxRow));
					mergeRects.Add(rect);
					mergeStart[Key(rect.X, rect.Y)] = rect;
					for (int r = rect.Y; r <= rect.Height; r++)
					{
						for (int c = rect.X; c <= rect.Width; c++)
						{
							used.Add(Key(c, r));
						}
					}
				}
			}
			// Merges are stored after clipping to the extent.
			d.mergeRectArray = mergeRects.ToArray();

			foreach (ICell cell in cells)
			{
				long key = Key(cell.ColumnIndex, cell.RowIndex);
				Rectangle merge;
				// A merged range's first cell passes the used check through the merged flag, even
				// though the loop above added it to used.
				bool merged = mergeStart.TryGetValue(key, out merge);
				if (Inside(cell.ColumnIndex, cell.RowIndex) && (merged || !used.Contains(key)))
				{
					// Removed so that only ranges with no stored first cell remain for the
					// empty-cell pass below.
					mergeStart.Remove(key);
					if (AddCell(cell, merged ? merge : new Rectangle(cell.ColumnIndex, cell.RowIndex, cell.ColumnIndex, cell.RowIndex)))
					{
						// Only cells that have text are marked, so styled empty cells can still be
						// run over by text from a neighbour.
						used.Add(key);
					}
				}
			}
			foreach (Rectangle rect in mergeStart.Values)
			{
				// A merged range with no stored first cell still gets a record, styled with the
				// default style, so its borders and extent are kept.
				AddCell(null, rect);
			}
			// The record pass follows the sheet's enumeration order; this sort puts cellData in
			// row-major order.
			d.cellData.Sort((a, b) => a.start.Y != b.start.Y ? a.start.Y - b.start.Y : a.start.X - b.start.X);

			// a left or general aligned string runs on over empty cells to its right
			foreach (Tuple<CellData, string, int> o in this.overflows)
			{
				CellData cd = o.Item1;
				CellAttrInfo attr = d.attrInfo[o.Item3];
				double width = 0;
				// Substring(1) skips the type marker. Wide characters count one font-pixel height
				// each; characters below U+1100 and half-width katakana count 0.6 of it.
				foreach (char ch in o.Item2.Substring(1))
				{
					width += (ch < 0x1100 || ch >= 0xFF61 && ch <= 0xFF9F ? 0.6 : 1.0) * d.fontInfo[attr.ifnt].fontPoint * 96 / 72;
				}
				int available = d.cellWidth[cd.start.X];
				// Runs only for alignment values 0 and 1 without wrapping. It stops once the width
				// fits, at the extent's edge, or at a used cell. Example: with a 64-pixel start
				// cell and 96.8 pixels of text, one 64-pixel neighbour gives 128, so end.Width
				// becomes start.X + 1.
				for (int c = cd.start.X + 1; attr.alc <= 1 && attr.fWrap == 0 && available < width && c <= this.maxCol && !used.Contains(Key(c, cd.start.Y)); c++)
				{
					available += d.cellWidth[c];
					cd.end.Width = c;
				}
			}

			List<Hyperlink> links = new List<Hyperlink>();
			foreach (IHyperlink h in this.sheet.GetHyperlinkList())
			{
				// Hyperlink ends are clipped to the extent, but starts are not checked.
				links.Add(new Hyperlink { cellPosition = Position(h.FirstColumn, h.FirstRow, h.LastColumn, h.LastRow), hyperlink = h.Address });
			}
			d.hyperlinks = links.ToArray();
			ReadValidations();
			ReadConditionalFormats();
			return d;
		}

		/// <summary>
		/// A column width in 1/256 of a digit as pixels.
		/// </summary>
		private int Pixels(double units)
		{
			// 128 / digitWidth is integer division. With digitWidth 7 it is 18, so 2048 units give
			// (2066 / 256) × 7 = 56.49, which truncates to 56 pixels.
			return (int)((units + 128 / this.digitWidth) / 256 * this.digitWidth);
		}

		private static long Key(int col, int row)
		{
			// Packs the row above 16 bits of column. Column 3 of row 2 becomes 131075. Keys stay
			// distinct while column indexes fit in 16 bits.
			return (long)row << 16 | (uint)col;
		}

		private void Extend(int col, int row)
		{
			this.maxCol = Math.Max(this.maxCol, col);
			this.maxRow = Math.Max(this.maxRow, row);
		}

		/// <summary>
		/// Whether index lies before the print area's first row or column and outside the print
		/// titles, so that it is not printed.
		/// </summary>
		private static bool Outside(int index, int? first, Point titles)
		{
			// Returns false when there is no print area. Otherwise only indexes before its start
			// count, and an index inside the titles' inclusive X..Y span is still shown.
			return first.HasValue && index < first.Value && (index < titles.X || index > titles.Y);
		}

		private bool Inside(int col, int row)
		{
			// Indexes past the extent are rejected. Leading rows and columns are rejected only
			// when they fall outside both the print area and the print titles.
			return col <= this.maxCol && row <= this.maxRow && !Outside(col, this.area?.FirstColumn, this.data.printTitleColumns) && !Outside(row, this.area?.FirstRow, this.data.printTitleRows);
		}

		private CellPosition Position(int sx, int sy, int ex, int ey)
		{
			// The start is kept as given; only the end is clipped to the extent.
			return new CellPosition { sx = sx, sy = sy, ex = Math.Min(ex, this.maxCol), ey = Math.Min(ey, this.maxRow) };
		}

		/// <summary>
		/// Adds the CellData and record of cell (null for an empty merged range) covering rect;
		/// true when it has a value.
		/// </summary>
		private bool AddCell(ICell cell, Rectangle rect)
		{
			// A null cell stands for a merged range with no cell, which takes the default style.
			ICellStyle style = cell == null ? this.defaultStyle : cell.CellStyle;
			int attr = AddAttr(style);
			CellData cd = new CellData { start = rect, end = rect };
			int section = 0;
			string text = cell == null ? null : Display(cell, cd, ref section);
			// A single cell's rectangle has its last column and row equal to its first.
			bool single = rect.Width == rect.X && rect.Height == rect.Y;
			// An empty, unstyled single cell gets neither a record nor a CellData.
			if (text == null && attr == 0 && single)
			{
				return false;
			}
			cd.pos = this.writer.BaseStream.Position;
			this.writer.Write(attr);
			// A styled empty cell or an empty merged range stops after the flag 0, with no runs.
			this.writer.Write(text == null ? 0 : 1);
			this.data.cellData.Add(cd);
			if (text == null)
			{
				return false;
			}
			if (single && cd.type == 1)
			{
				// Only single text cells (type 1) can spread over neighbours; merged ranges keep
				// their own size.
				this.overflows.Add(Tuple.Create(cd, text, attr));
			}
			// runs: the cell's font, or the fonts of its rich text; a colour of the format's section wins
			FontInfo cellFont = this.data.fontInfo[this.data.attrInfo[attr].ifnt];
			FontInfo font = cellFont;
			// The format section that Display picked can carry a colour. For .xlsx it is mapped
			// through the Document's palette to RGB, to match the RGB colours read elsewhere for
			// that format.
			int color = Format.GetFormatColor(Format.SplitSections(cd.fmt)[section]);
			color = color > 0 && this.xlsx ? Tools.GetColorRGB(this.document.GetPalette(color).ToArgb() & 0xFFFFFF) : color;
			IRichTextString rich = cell.CellType == CellType.String ? cell.RichStringCellValue : null;
			List<Tuple<string, FontInfo>> runs = new List<Tuple<string, FontInfo>>();
			int start = 0;
			// Rich runs apply only when the formatted text is exactly the stored string. Run i
			// starts at GetIndexOfFormattingRun(i), and the text before it takes the previous
			// font, starting with the cell's own font. Example: "abcdef" with runs at 0 and 3
			// yields "", then "abc" in the first run font, then "def" in the second; the empty
			// piece is dropped.
			for (int i = 0; rich != null && text == "\x0002" + rich.String && i < rich.NumFormattingRuns; i++)
			{
				int next = rich.GetIndexOfFormattingRun(i);
				runs.Add(Tuple.Create(rich.String.Substring(start, next - start), font));
				IFont runFont = rich is HSSFRichTextString ? this.workbook.GetFontAt(((HSSFRichTextString)rich).GetFontOfFormattingRun(i)) : ((XSSFRichTextString)rich).GetFontOfFormattingRun(i);
				font = runFont == null ? cellFont : ToFont(runFont);
				start = next;
			}
			// start + 1 skips the marker at index 0 of text.
			runs.Add(Tuple.Create(text.Substring(start + 1), font));
			runs.RemoveAll(r => r.Item1.Length == 0);
			if (runs.Count == 0)
			{
				// At least one run is always written, so a reader of the stream never sees a count
				// of 0.
				runs.Add(Tuple.Create("", font));
			}
			// the runs hold the displayed text without FormatString's marker
			this.writer.Write(runs.Count);
			for (int i = 0; i < runs.Count; i++)
			{
				FontInfo f = runs[i].Item2;
				this.writer.Write(runs[i].Item1);
				this.writer.Write(f.fontName ?? "");
				this.writer.Write(f.fontPoint);
				this.writer.Write(f.fontStyle);
				this.writer.Write(f.fontULine);
				// A non-zero format colour overrides every run's font colour.
				this.writer.Write(color > 0 ? color : f.fontColor);
			}
			return true;
		}

		/// <summary>
		/// The displayed text of cell with its marker ('\x0001' number or date, '\x0002' other),
		/// null when blank; fills the type, sign, format and formula of cd.
		/// </summary>
		private string Display(ICell cell, CellData cd, ref int section)
		{
			CellType type = cell.CellType;
			CellValue value = null;
			cd.fmt = Format.Code(cell.CellStyle.GetDataFormatString(), cell.CellStyle.DataFormat);
			if (type == CellType.Formula)
			{
				cd.formula = cell.CellFormula;
				try
				{
					// Evaluation errors are swallowed. isValidFormula is then left unset, and
					// value stays null, so the cached result is used.
					value = this.evaluator.Evaluate(cell);
					cd.isValidFormula = value.CellType != CellType.Error;
				}
				catch
				{
				}
				// When formulas are not to be applied, the stored cached result is shown even if
				// evaluation succeeded.
				value = this.document.ApplyFormula ? value : null;
				type = value != null ? value.CellType : cell.CachedFormulaResultType;
			}
			bool isDate = false;
			switch (type)
			{
				case CellType.Numeric:
					double v = value != null ? value.NumberValue : cell.NumericCellValue;
					string text = Format.FormatString("\x0001", v, cd.fmt, cell.CellStyle.DataFormat, ref section, ref isDate, true);
					if (isDate && this.workbook.IsDate1904())
					{
						// A date in the 1904 system is shifted by 1462 days to the 1900 system
						// before it is formatted again. The ref section and isDate are reset by
						// that second call.
						text = Format.FormatString("\x0001", v + 1462, cd.fmt, cell.CellStyle.DataFormat, ref section, ref isDate, true);
					}
					// Type codes: 4 is a date, 2 is a whole number below 1e15 in size, and 3 is
					// any other number. Strings and booleans use 1, errors use 5.
					cd.type = isDate ? 4 : v == Math.Floor(v) && Math.Abs(v) < 1e15 ? 2 : 3;
					cd.sign = Math.Sign(v);
					return text;
				case CellType.String:
					cd.type = 1;
					return Format.FormatString("\x0002" + (value != null ? value.StringValue : cell.StringCellValue), 0, cd.fmt, cell.CellStyle.DataFormat, ref section, ref isDate, true);
				case CellType.Boolean:
					cd.type = 1;
					return (value != null ? value.BooleanValue : cell.BooleanCellValue) ? "\x0002TRUE" : "\x0002FALSE";
				case CellType.Error:
					cd.type = 5;
					return "\x0002" + FormulaError.ForInt(value != null ? value.ErrorValue : cell.ErrorCellValue).String;
			}
			// Blank cells and any other type give null, which AddCell treats as having no text.
			return null;
		}

		private FontInfo ToFont(IFont font)
		{
			// An .xlsx font colour is RGB with 0 for automatic; an .xls font keeps its palette
			// index.
			int color = this.xlsx ? Rgb(((XSSFFont)font).GetXSSFColor(), 0) : font.Color;
			// The style bits are 1 bold, 2 italic, 4 strikeout, 8 superscript and 16 subscript.
			return new FontInfo
			{
				fontName = font.FontName,
				fontPoint = font.FontHeightInPoints,
				fontStyle = (font.IsBold ? 1 : 0) | (font.IsItalic ? 2 : 0) | (font.IsStrikeout ? 4 : 0) | (font.TypeOffset == FontSuperScript.Super ? 8 : font.TypeOffset == FontSuperScript.Sub ? 16 : 0),
				fontULine = (int)font.Underline,
				fontColor = color
			};
		}

		private int AddFont(IFont font)
		{
			FontInfo f = ToFont(font);
			string key = string.Join("|", f.fontName, f.fontPoint, f.fontStyle, f.fontULine, f.fontColor);
			int index;
			if (!this.fonts.TryGetValue(key, out index))
			{
				// A new font's index is the table's count before it is added, so indexes match
				// list positions.
				this.fonts[key] = index = this.data.fontInfo.Count;
				this.data.fontInfo.Add(f);
			}
			return index;
		}

		private int AddAttr(ICellStyle style)
		{
			int index;
			// Styles already seen return their cached entry without rebuilding the key.
			if (this.styles.TryGetValue(style.Index, out index))
			{
				return index;
			}
			XSSFCellStyle x = style as XSSFCellStyle;
			CellAttrInfo a = new CellAttrInfo
			{
				fls = (short)style.FillPattern,
				icvFore = Color(x?.FillForegroundXSSFColor, style.FillForegroundColor, 0),
				icvBack = Color(x?.FillBackgroundXSSFColor, style.FillBackgroundColor, 0xFFFFFF),
				icvTop = Color(x?.TopBorderXSSFColor, style.TopBorderColor, 0),
				icvBottom = Color(x?.BottomBorderXSSFColor, style.BottomBorderColor, 0),
				icvLeft = Color(x?.LeftBorderXSSFColor, style.LeftBorderColor, 0),
				icvRight = Color(x?.RightBorderXSSFColor, style.RightBorderColor, 0),
				dgTop = (short)style.BorderTop,
				dgBottom = (short)style.BorderBottom,
				dgLeft = (short)style.BorderLeft,
				dgRight = (short)style.BorderRight,
				fLocked = (short)(style.IsLocked ? 1 : 0),
				fWrap = (short)(style.WrapText ? 1 : 0),
				alc = (int)style.Alignment,
				alcV = style.VerticalAlignment == VerticalAlignment.None ? (int)AlignmentStyle.Bottom : (int)style.VerticalAlignment
			};
			// a solid fill shows its foreground colour, which HtmlCreator and View read from icvBack;
			// colours of absent fills and borders are cleared so that equal formats share an entry
			a.icvBack = a.fls == 1 ? a.icvFore : a.fls == 0 ? 0 : a.icvBack;
			// Fill pattern 1 (solid) copies the foreground into the background; pattern 0 clears
			// both colours. Borders of style 0 lose their colour, so unused colours do not split
			// otherwise equal keys.
			a.icvFore = a.fls == 0 ? 0 : a.icvFore;
			a.icvTop = a.dgTop == 0 ? 0 : a.icvTop;
			a.icvBottom = a.dgBottom == 0 ? 0 : a.icvBottom;
			a.icvLeft = a.dgLeft == 0 ? 0 : a.icvLeft;
			a.icvRight = a.dgRight == 0 ? 0 : a.icvRight;
			// The font is registered before the key is built, because its index is part of the
			// key.
			a.ifnt = AddFont(style.GetFont(this.workbook));
			string key = string.Join("|", a.fls, a.icvFore, a.icvBack, a.icvTop, a.icvBottom, a.icvLeft, a.icvRight, a.dgTop, a.dgBottom, a.dgLeft, a.dgRight, a.fLocked, a.fWrap, a.ifnt, a.alc, a.alcV);
			if (!this.attrs.TryGetValue(key, out index))
			{
				this.attrs[key] = index = this.data.attrInfo.Count;
				this.data.attrInfo.Add(a);
			}
			// Different style indexes with identical fields end up pointing at the same attribute
			// entry.
			this.styles[style.Index] = index;
			return index;
		}

		/// <summary>
		/// An .xlsx colour (theme and tint applied) as 0x00BBGGRR, auto when unset or automatic.
		/// </summary>
		private static int Rgb(IColor color, int auto)
		{
			XSSFColor x = color as XSSFColor;
			// The tinted colour is preferred over the plain RGB; automatic or missing colours give
			// the caller's auto value.
			byte[] rgb = x == null || x.IsAuto ? null : x.RGBWithTint ?? x.RGB;
			return rgb == null ? auto : rgb[0] | rgb[1] << 8 | rgb[2] << 16;
		}

		/// <summary>
		/// A colour of a style or a conditional format: RGB for .xlsx, the palette index for .xls.
		/// </summary>
		private int Color(IColor color, short index, int auto)
		{
			// For .xls the palette index passes through unchanged, and the auto value is not used.
			return this.xlsx ? Rgb(color, auto) : index;
		}

		private void ReadPageSetup()
		{
			ViewData d = this.data;
			IPrintSetup ps = this.sheet.PrintSetup;
			// A scale of 0 or less is treated as 100 percent.
			d.scale = ps.Scale > 0 ? ps.Scale : 100;
			d.orientation = ps.Landscape ? 1 : 0;
			string paper = "9,A4,210,297";
			foreach (string p in papers.Split(';'))
			{
				// The code must match the text before the first comma, so code 1 does not match
				// "10,...". If nothing matches, A4 is used.
				paper = p.StartsWith(ps.PaperSize + ",") ? p : paper;
			}
			string[] parts = paper.Split(',');
			d.paperName = parts[1];
			d.paperWidth = double.Parse(parts[2], CultureInfo.InvariantCulture);
			d.paperHeight = double.Parse(parts[3], CultureInfo.InvariantCulture);
			d.marginLeft = this.sheet.GetMargin(MarginType.LeftMargin);
			d.marginRight = this.sheet.GetMargin(MarginType.RightMargin);
			d.marginTop = this.sheet.GetMargin(MarginType.TopMargin);
			d.marginBottom = this.sheet.GetMargin(MarginType.BottomMargin);
			d.marginHeader = ps.HeaderMargin;
			d.marginFooter = ps.FooterMargin;
			d.headerString = RawText(this.sheet.Header);
			d.footerString = RawText(this.sheet.Footer);
			int offset = this.xlsx ? 0 : 1;
			d.rowBreaks = Array.ConvertAll(this.sheet.RowBreaks, b => b - offset);
			// Break indexes from .xls are lowered by one; .xlsx ones are kept as read.
			d.colBreaks = Array.ConvertAll(this.sheet.ColumnBreaks, b => b - offset);
			if (this.document.ApplyPrintTitle)
			{
				CellRangeAddress rows = this.sheet.RepeatingRows;
				CellRangeAddress cols = this.sheet.RepeatingColumns;
				// Without repeating rows or columns, or when ApplyPrintTitle is off, the
				// ViewData's existing title values stay.
				d.printTitleRows = rows == null ? d.printTitleRows : new Point(rows.FirstRow, rows.LastRow);
				d.printTitleColumns = cols == null ? d.printTitleColumns : new Point(cols.FirstColumn, cols.LastColumn);
			}
			string printArea = this.document.PdfApplyPrintArea ? this.workbook.GetPrintArea(this.workbook.GetSheetIndex(this.sheet)) : null;
			if (printArea != null)
			{
				string first = printArea.Split(',')[0];
				// Only the first range of a multi-range print area is used, after its sheet prefix
				// up to '!' is removed. For example, "Sheet1!$A$1:$D$20,Sheet1!$F$1:$G$5" becomes
				// "$A$1:$D$20".
				this.area = CellRangeAddress.ValueOf(first.Substring(first.LastIndexOf('!') + 1));
			}
		}

		/// <summary>
		/// A header's or footer's string with Excel's codes as stored.
		/// </summary>
		private static string RawText(IHeaderFooter h)
		{
			// Any header object that is not the .xls HeaderFooter type is cast to
			// XSSFHeaderFooter.
			return h is HeaderFooter ? ((HeaderFooter)h).RawText : ((XSSFHeaderFooter)h).Text;
		}

		private void ReadPictures()
		{
			IDrawing drawing = this.sheet.DrawingPatriarch;
			// Only pictures placed directly on the drawing are found; other shapes and sheets
			// without a drawing give nothing.
			IEnumerable<object> shapes = drawing is HSSFPatriarch ? ((HSSFPatriarch)drawing).Children : drawing is XSSFDrawing ? (IEnumerable<object>)((XSSFDrawing)drawing).GetShapes() : new object[0];
			foreach (object shape in shapes)
			{
				IPicture picture = shape as IPicture;
				IClientAnchor a = picture == null ? null : picture.ClientAnchor;
				if (a != null)
				{
					// .xlsx anchor offsets are in EMUs and are converted to pixels; .xls offsets
					// are kept in their stored units.
					int div = this.xlsx ? Units.EMU_PER_PIXEL : 1;
					this.data.shapeInfo.Add(new ShapeInfo
					{
						rect = new Rectangle(a.Col1, a.Row1, a.Col2, a.Row2),
						rectRelative = new Rectangle(a.Dx1 / div, a.Dy1 / div, a.Dx2 / div, a.Dy2 / div),
						image = picture.PictureData.Data
					});
					// A picture's far corner widens the extent just as a cell would.
					Extend(a.Col2, a.Row2);
				}
			}
		}

		private void ReadValidations()
		{
			List<DataValidation> list = new List<DataValidation>();
			foreach (IDataValidation dv in this.sheet.GetDataValidations())
			{
				IDataValidationConstraint c = dv.ValidationConstraint;
				DataValidation v = new DataValidation { type = (DataValidationType)c.GetValidationType(), _operator = (DataValidationOperator)c.Operator, error = dv.ErrorBoxText };
				if (v.type == DataValidationType.List)
				{
					// An explicit list wins. Otherwise the list formula's cells are read, and a
					// failed lookup yields an empty array.
					v.data = c.ExplicitListValues ?? ListValues(c.Formula1);
				}
				else
				{
					// an .xls constraint keeps plain numbers as values, not formulas
					DVConstraint h = c as DVConstraint;
					v.min = h != null && h.Formula1 == null && !double.IsNaN(h.Value1) ? h.Value1 : Number(c.Formula1);
					v.max = h != null && h.Formula2 == null && !double.IsNaN(h.Value2) ? h.Value2 : Number(c.Formula2);
				}
				foreach (CellRangeAddress r in dv.Regions.CellRangeAddresses)
				{
					// Regions starting past the extent are dropped. The validation itself is kept
					// even when none of its regions remain.
					if (r.FirstColumn <= this.maxCol && r.FirstRow <= this.maxRow)
					{
						v.cellPositions.Add(Position(r.FirstColumn, r.FirstRow, r.LastColumn, r.LastRow));
					}
				}
				list.Add(v);
			}
			this.data.dataValidations = list.ToArray();
		}

		/// <summary>
		/// The cell referenced by formula (a cell reference, maybe with its sheet), or null.
		/// </summary>
		private ICell Referenced(CellReference r)
		{
			// A sheet name that does not exist in the workbook, or a missing row, gives null.
			ISheet s = r.SheetName == null ? this.sheet : this.workbook.GetSheet(r.SheetName);
			IRow row = s == null ? null : s.GetRow(r.Row);
			return row == null ? null : row.GetCell(r.Col);
		}

		/// <summary>
		/// A number given as a constant or a cell reference; 0 otherwise.
		/// </summary>
		private double Number(string formula)
		{
			double n = 0;
			// An empty formula or a plain number returns at once; n stays 0 for empty input.
			if (string.IsNullOrEmpty(formula) || double.TryParse(formula, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
			{
				return n;
			}
			try
			{
				ICell cell = Referenced(new CellReference(formula.TrimStart('=')));
				// Anything that is neither a number nor a readable cell reference, including
				// failed evaluation, gives 0.
				return cell == null ? 0 : this.evaluator.Evaluate(cell).NumberValue;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// The displayed values of the cells a list validation refers to (a range or a name).
		/// </summary>
		private string[] ListValues(string formula)
		{
			try
			{
				// A defined name is resolved to the formula it refers to before being parsed as an
				// area.
				IName name = this.workbook.GetName(formula);
				AreaReference area = new AreaReference((name != null ? name.RefersToFormula : formula).TrimStart('='), this.workbook.SpreadsheetVersion);
				return Array.ConvertAll(area.GetAllReferencedCells(), r =>
				{
					ICell cell = Referenced(r);
					int section = 0;
					string text = cell == null ? null : Display(cell, new CellData(), ref section);
					// Each entry is the cell's displayed text without its marker. Missing or blank
					// cells give an empty string.
					return text == null ? "" : text.Substring(1);
				});
			}
			catch
			{
				return new string[0];
			}
		}

		private void ReadConditionalFormats()
		{
			ISheetConditionalFormatting scf = this.sheet.SheetConditionalFormatting;
			// Requires the evaluator to expose NPOI's WorkbookEvaluator, which can evaluate rule
			// formulas relative to any cell.
			WorkbookEvaluator we = ((IWorkbookEvaluatorProvider)this.evaluator).GetWorkbookEvaluator();
			ConditionalFormatting[] result = new ConditionalFormatting[scf.NumConditionalFormattings];
			for (int i = 0; i < result.Length; i++)
			{
				IConditionalFormatting cf = scf.GetConditionalFormattingAt(i);
				result[i] = new ConditionalFormatting();
				for (int j = 0; j < cf.NumberOfRules; j++)
				{
					IConditionalFormattingRule rule = cf.GetRule(j);
					List<Point> fits = new List<Point>();
					foreach (CellRangeAddress r in cf.GetFormattingRanges())
					{
						// Each rule is tested on every cell of its ranges inside the extent, so
						// the cost grows with rules times cells.
						for (int row = r.FirstRow; row <= Math.Min(r.LastRow, this.maxRow); row++)
						{
							for (int col = r.FirstColumn; col <= Math.Min(r.LastColumn, this.maxCol); col++)
							{
								if (Matches(we, rule, r, row, col))
								{
									fits.Add(new Point(col, row));
								}
							}
						}
					}
					// The rule's positions are stored even when nothing matches.
					result[i].cfRules.Add(new ConditionalFormattingRule { fitPosition = fits.ToArray(), dxf = Dxf(rule) });
				}
			}
			this.data.conditionalFormattings = result;
		}

		/// <summary>
		/// Whether a cell-value or formula rule holds at (col, row); the rule's formulas are
		/// relative to the first cell of region.
		/// </summary>
		private bool Matches(WorkbookEvaluator we, IConditionalFormattingRule rule, CellRangeAddress region, int row, int col)
		{
			CellReference target = new CellReference(this.sheet.SheetName, row, col, false, false);
			try
			{
				if (rule.ConditionType == ConditionType.Formula)
				{
					object truth = Value(we.Evaluate(rule.Formula1, target, region));
					// Booleans arrive as 1.0 or 0.0 from Value, so TRUE matches. A string or error
					// result never matches.
					return truth is double && (double)truth != 0;
				}
				if (rule.ConditionType != ConditionType.CellValueIs)
				{
					return false;
				}
				// The cell's own value is taken by evaluating a reference to it, so formulas and
				// blanks are handled the same way.
				object v = Value(we.Evaluate(new CellReference(row, col).FormatAsString(), target));
				int? a = Compare(v, Value(we.Evaluate(rule.Formula1, target, region)));
				int? b = rule.Formula2 == null ? null : Compare(v, Value(we.Evaluate(rule.Formula2, target, region)));
				// Lifted comparisons with null are false, so a missing bound or a type mismatch
				// makes between false. Reversed bounds still work: value 5 against 10 and 1 gives
				// a = -1 and b = 1, which counts as between.
				bool between = a >= 0 && b <= 0 || a <= 0 && b >= 0;
				switch (rule.ComparisonOperation)
				{
					case ComparisonOperator.Between: return between;
					// NotBetween and NotEqual require values that can be compared, so mismatched
					// types never match.
					case ComparisonOperator.NotBetween: return a.HasValue && b.HasValue && !between;
					case ComparisonOperator.Equal: return a == 0;
					case ComparisonOperator.NotEqual: return a.HasValue && a != 0;
					case ComparisonOperator.GreaterThan: return a > 0;
					case ComparisonOperator.LessThan: return a < 0;
					case ComparisonOperator.GreaterThanOrEqual: return a >= 0;
					case ComparisonOperator.LessThanOrEqual: return a <= 0;
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// An evaluated value as a double (numbers, booleans, blank as 0) or a string; null for errors.
		/// </summary>
		private static object Value(ValueEval v)
		{
			// A reference takes its referenced value; an area takes its top-left cell.
			v = v is RefEval ? ((RefEval)v).GetInnerValueEval(((RefEval)v).FirstSheetIndex) : v is AreaEval ? ((AreaEval)v).GetRelativeValue(0, 0) : v;
			return v is NumberEval ? ((NumberEval)v).NumberValue : v is StringEval ? ((StringEval)v).StringValue : v is BoolEval ? (((BoolEval)v).BooleanValue ? 1.0 : 0.0) : v is BlankEval ? (object)0.0 : null;
		}

		private static int? Compare(object x, object y)
		{
			// Strings compare case-insensitively. Mixing a number and a string gives null.
			return x is double && y is double ? ((double)x).CompareTo((double)y) : x is string && y is string ? string.Compare((string)x, (string)y, true) : (int?)null;
		}

		/// <summary>
		/// A rule's differential format; what it does not set stays -1 (keep the cell's own).
		/// </summary>
		private Formatting Dxf(IConditionalFormattingRule rule)
		{
			Formatting f = new Formatting();
			IPatternFormatting p = rule.PatternFormatting;
			if (p != null)
			{
				f.fls = (short)p.FillPattern;
				f.icvFore = Color(p.FillForegroundColorColor, p.FillForegroundColor, 0);
				f.icvBack = Color(p.FillBackgroundColorColor, p.FillBackgroundColor, 0xFFFFFF);
				// Pattern 0 or 1 becomes solid. Its colour is taken from the background when one
				// is set, else from the foreground, and is written to both.
				if (f.fls <= 1)
				{
					// a solid differential fill keeps its colour in the background colour
					f.fls = 1;
					f.icvFore = f.icvBack = p.FillBackgroundColorColor != null ? f.icvBack : f.icvFore;
				}
			}
			IBorderFormatting b = rule.BorderFormatting;
			if (b != null)
			{
				// A border style of 0 in the rule becomes -1, so the cell's own border stays.
				f.dgTop = b.BorderTop > 0 ? (short)b.BorderTop : (short)-1;
				f.dgBottom = b.BorderBottom > 0 ? (short)b.BorderBottom : (short)-1;
				f.dgLeft = b.BorderLeft > 0 ? (short)b.BorderLeft : (short)-1;
				f.dgRight = b.BorderRight > 0 ? (short)b.BorderRight : (short)-1;
				f.icvTop = Color(b.TopBorderColorColor, b.TopBorderColor, 0);
				f.icvBottom = Color(b.BottomBorderColorColor, b.BottomBorderColor, 0);
				f.icvLeft = Color(b.LeftBorderColorColor, b.LeftBorderColor, 0);
				f.icvRight = Color(b.RightBorderColorColor, b.RightBorderColor, 0);
			}
			IFontFormatting font = rule.FontFormatting;
			if (font != null)
			{
				// Only a true value is applied, so a rule cannot switch bold, italic or underline
				// off.
				f.i = font.IsItalic ? 1 : -1;
				f.b = font.IsBold ? 1 : -1;
				f.u = font.UnderlineType != FontUnderlineType.None ? 1 : -1;
				// Strikeout is read only from .xls rule fonts; .xlsx rules always give -1.
				f.strike = font is HSSFFontFormatting && ((HSSFFontFormatting)font).IsStrikeout ? 1 : -1;
				// .xls rules fill indexed and .xlsx rules fill rgb; the other field is left at 0.
				f.indexed = this.xlsx ? (short)0 : font.FontColorIndex;
				f.rgb = this.xlsx ? Rgb(font.FontColor, 0) : 0;
			}
			ExcelNumberFormat format = rule.NumberFormat;
			if (format != null)
			{
				f.formatCode = format.Format;
				f.ifmt = (short)format.Idx;
			}
			return f;
		}
	}
}
