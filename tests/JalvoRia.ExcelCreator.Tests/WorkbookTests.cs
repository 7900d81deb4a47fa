/*
 * Checks how Document turns xls and xlsx workbooks into ViewData, along with the Format and
 * palette helpers it uses. Each workbook is built with NPOI, saved to a temporary file and loaded
 * with SetViewData. Cells are then found in ViewData.cellData by their start position. Their text
 * runs are read back from the Document by seeking to the cell's stored position and reading, in
 * this order, an attribute index, a run flag and the runs. Most cases run once per format, because
 * widths, heights, colours and break positions differ between the two.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using JalvoRia.ExcelCreator;
using JalvoRia.ExcelCreator.Xls;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
	public class WorkbookTests
	{
		static string Save(IWorkbook wb)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + (wb is XSSFWorkbook ? ".xlsx" : ".xls"));
			using (FileStream f = File.Create(path))
			{
				wb.Write(f);
			}
			return path;
		}

		/// <summary>
		/// The options run before SetViewData, so flags such as ApplyFormula or PdfApplyPrintArea
		/// take effect. The file is deleted once it is loaded, and the Document is still read from
		/// after Close.
		/// </summary>
		static Document Open(IWorkbook wb, Action<Document> options = null)
		{
			string path = Save(wb);
			Document d = new Document("test", StreamMode.ReadOnly) { ExcelFileType = wb is XSSFWorkbook ? ExcelFileType.Excel2007 : ExcelFileType.Excel2003 };
			options?.Invoke(d);
			// SetViewData returns the number of sheets read, and 0 when none could be read.
			Assert.True(d.SetViewData(path) > 0);
			d.Close();
			File.Delete(path);
			return d;
		}

		/// <summary>
		/// The reads must follow the stored order of attr, flag, then runs. Flag 0 means the cell
		/// has no text runs, and attr indexes ViewData.attrInfo.
		/// </summary>
		static TextInfo[] Runs(Document d, CellData c, out int attr)
		{
			int flag = 0;
			attr = 0;
			d.Seek(c.pos, SeekOrigin.Begin);
			d.Read(ref attr);
			d.Read(ref flag);
			TextInfo[] runs = new TextInfo[flag == 0 ? 0 : d.GetTextInfoCount()];
			d.ReadTextInfo(runs);
			return runs;
		}

		static CellData Cell(ViewData v, int x, int y)
		{
			// start.X is the column and start.Y the row; Single fails if the cell is absent or
			// listed twice.
			return v.cellData.Single(c => c.start.X == x && c.start.Y == y);
		}

		static ICell Set(ISheet s, int row, int col, object value)
		{
			ICell c = (s.GetRow(row) ?? s.CreateRow(row)).CreateCell(col);
			// Any other value, null included, leaves the cell blank for the caller to fill.
			if (value is double)
			{
				c.SetCellValue((double)value);
			}
			else if (value is string)
			{
				c.SetCellValue((string)value);
			}
			return c;
		}

		static ICellStyle Style(IWorkbook wb, string format)
		{
			ICellStyle style = wb.CreateCellStyle();
			style.DataFormat = wb.CreateDataFormat().GetFormat(format);
			return style;
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ReadsValuesMergesSizesStylesAndRuns(bool xlsx)
		{
			IWorkbook wb = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
			ISheet s = wb.CreateSheet("Data");
			Set(s, 0, 0, "Long text that runs on");
			Set(s, 0, 2, -1234.5).CellStyle = Style(wb, "#,##0.00;[Red]-#,##0.00");
			Set(s, 0, 3, 45306.0).CellStyle = Style(wb, "yyyy/mm/dd");
			IRichTextString rich = wb.GetCreationHelper().CreateRichTextString("Bold plain");
			IFont bold = wb.CreateFont();
			bold.IsBold = true;
			rich.ApplyFont(0, 4, bold);
			Set(s, 1, 0, null).SetCellValue(rich);
			ICellStyle fill = wb.CreateCellStyle();
			fill.FillPattern = FillPattern.SolidForeground;
			fill.FillForegroundColor = IndexedColors.Yellow.Index;
			fill.BorderTop = BorderStyle.Thin;
			Set(s, 1, 1, null).CellStyle = fill;
			Set(s, 1, 2, null).SetCellFormula("C1*2");
			Set(s, 3, 0, "M");
			s.AddMergedRegion(new CellRangeAddress(3, 4, 0, 1));
			s.SetColumnWidth(2, 20 * 256);
			s.GetRow(1).Height = 600;
			wb.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();

			Document d = Open(wb);
			ViewData v = d.ViewData[0];
			// Widths are in pixels: default columns are 59 in xlsx and 64 in xls, and 20 × 256
			// units gives 140.
			Assert.Equal(new[] { xlsx ? 59 : 64, xlsx ? 59 : 64, 140, xlsx ? 59 : 64 }, v.cellWidth);
			// Row 1 at 600 twips is 30 pt, which is 40 px at 96 dpi; other rows keep the default
			// of 20 or 17 px.
			Assert.Equal(new[] { xlsx ? 20 : 17, 40, xlsx ? 20 : 17, xlsx ? 20 : 17, xlsx ? 20 : 17 }, v.cellHeight);
			Assert.Equal(xlsx ? "Calibri" : "Arial", v.fontInfo[0].fontName);
			Assert.Equal(0, v.attrInfo[0].fls);

			int attr;
			CellData a1 = Cell(v, 0, 0);
			Assert.Equal("Long text that runs on", Runs(d, a1, out attr).Single().text);
			// The long text spills into the empty B1, so its end reaches column 1.
			Assert.Equal(new Rectangle(0, 0, 1, 0), a1.end);
			CellData c1 = Cell(v, 2, 0);
			TextInfo number = Runs(d, c1, out attr).Single();
			Assert.Equal("-1,234.50", number.text);
			// The [Red] section colours the text: 0x0000FF in xlsx, where red sits in the low
			// byte, and palette index 10 in xls.
			Assert.Equal(xlsx ? 0x0000FF : 10, number.fontColor);
			Assert.Equal(3, c1.type);
			// Type 3 with sign −1 marks a negative number, and the date cell is type 4.
			Assert.Equal(-1, c1.sign);
			Assert.Equal(4, Cell(v, 3, 0).type);
			Assert.Equal("2024/01/15", Runs(d, Cell(v, 3, 0), out attr)[0].text);

			TextInfo[] runs = Runs(d, Cell(v, 0, 1), out attr);
			// The runs split where the font changes, and fontStyle 1 is bold.
			Assert.Equal(new[] { "Bold", " plain" }, runs.Select(r => r.text));
			Assert.Equal(new[] { 1, 0 }, runs.Select(r => r.fontStyle));
			CellData b2 = Cell(v, 1, 1);
			Assert.Empty(Runs(d, b2, out attr));
			Assert.Equal(0, b2.type);
			Assert.Equal(1, v.attrInfo[attr].fls);
			// The blank cell keeps its style: fill pattern 1, yellow as 0x00FFFF in xlsx or index
			// 13 in xls, and a thin top border.
			Assert.Equal(xlsx ? 0x00FFFF : 13, v.attrInfo[attr].icvBack);
			Assert.Equal((short)BorderWidth.Thin, v.attrInfo[attr].dgTop);
			CellData c2 = Cell(v, 2, 1);
			Assert.Equal("C1*2", c2.formula);
			Assert.True(c2.isValidFormula);
			// The formula cell shows its evaluated value, 2 × −1234.5 = −2469, in General format
			// rather than in C1's format.
			Assert.Equal(2, c2.type);
			Assert.Equal("-2469", Runs(d, c2, out attr)[0].text);

			// The merged A4:B5 appears as (0,3,1,4); only its top-left cell is listed, and row 4
			// has no cells.
			Assert.Equal(new[] { new Rectangle(0, 3, 1, 4) }, v.mergeRectArray);
			Assert.Equal(new Rectangle(0, 3, 1, 4), Cell(v, 0, 3).start);
			Assert.DoesNotContain(v.cellData, c => c.start.Y == 4);
			d.Dispose();
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ReadsHyperlinksValidationsAndConditionalFormats(bool xlsx)
		{
			IWorkbook wb = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
			ISheet s = wb.CreateSheet("Data");
			for (int i = 0; i < 5; i++)
			{
				Set(s, i, 0, 10.0 * (i + 1));
			}
			IHyperlink link = wb.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
			link.Address = "https://example.com/";
			Set(s, 0, 1, "link").Hyperlink = link;
			Set(s, 0, 3, 2.0);
			IDataValidationHelper h = s.GetDataValidationHelper();
			s.AddValidationData(h.CreateValidation(h.CreateExplicitListConstraint(new[] { "Yes", "No" }), new CellRangeAddressList(0, 1, 2, 2)));
			s.AddValidationData(h.CreateValidation(h.CreateFormulaListConstraint("$A$1:$A$2"), new CellRangeAddressList(2, 2, 2, 2)));
			IDataValidation dv = h.CreateValidation(h.CreateDecimalConstraint(OperatorType.BETWEEN, "1.5", "9"), new CellRangeAddressList(0, 65535, 3, 3));
			dv.CreateErrorBox("Error", "Out of range");
			s.AddValidationData(dv);
			ISheetConditionalFormatting cf = s.SheetConditionalFormatting;
			IConditionalFormattingRule between = cf.CreateConditionalFormattingRule(ComparisonOperator.Between, "20", "40");
			IPatternFormatting pattern = between.CreatePatternFormatting();
			pattern.FillBackgroundColor = IndexedColors.Red.Index;
			pattern.FillPattern = FillPattern.SolidForeground;
			between.CreateFontFormatting().SetFontStyle(false, true);
			IConditionalFormattingRule formula = cf.CreateConditionalFormattingRule("MOD($A1,20)=0");
			formula.CreateFontFormatting().FontColorIndex = IndexedColors.Blue.Index;
			cf.AddConditionalFormatting(new[] { new CellRangeAddress(0, 4, 0, 0) }, new[] { between, formula });

			ViewData v = Open(wb).ViewData[0];
			Assert.Equal("https://example.com/", v.hyperlinks.Single().hyperlink);
			// sx is the column of B1.
			Assert.Equal(1, v.hyperlinks[0].cellPosition.sx);
			DataValidation[] dvs = v.dataValidations;
			Assert.Equal(new[] { "Yes", "No" }, dvs[0].data);
			Assert.Equal(1, dvs[0].cellPositions[0].ey);
			// The formula list $A$1:$A$2 is resolved to the cell texts 10 and 20.
			Assert.Equal(new[] { "10", "20" }, dvs[1].data);
			Assert.Equal(DataValidationType.Decimal, dvs[2].type);
			Assert.Equal(1.5, dvs[2].min);
			Assert.Equal(9, dvs[2].max);
			Assert.Equal("Out of range", dvs[2].error);
			// The validation over rows 0..65535 is cut to the last used row, 4.
			Assert.Equal(4, dvs[2].cellPositions[0].ey);

			ConditionalFormattingRule[] rules = v.conditionalFormattings.Single().cfRules.ToArray();
			// Between 20 and 40 matches A2..A4 (values 20, 30, 40), and MOD($A1,20)=0 matches A2
			// and A4. Each point is (column, row).
			Assert.Equal(new[] { new Point(0, 1), new Point(0, 2), new Point(0, 3) }, rules[0].fitPosition);
			Assert.Equal(new[] { new Point(0, 1), new Point(0, 3) }, rules[1].fitPosition);
			Assert.Equal(1, rules[0].dxf.fls);
			Assert.Equal(xlsx ? 0x0000FF : 10, rules[0].dxf.icvBack);
			// SetFontStyle(false, true) sets bold only, and italic reads −1, as does the top
			// border that the rule never sets.
			Assert.Equal(1, rules[0].dxf.b);
			Assert.Equal(-1, rules[0].dxf.i);
			Assert.Equal(-1, rules[0].dxf.dgTop);
			// Blue comes as rgb 0xFF0000 in xlsx, with blue in the high byte, and as palette index
			// 12 in xls.
			Assert.Equal(xlsx ? 0xFF0000 : 0, rules[1].dxf.rgb);
			Assert.Equal(xlsx ? 0 : 12, rules[1].dxf.indexed);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ReadsPageSetupPicturesPrintAreaTitlesAndLimit(bool xlsx)
		{
			IWorkbook wb = xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
			ISheet s = wb.CreateSheet("Data");
			for (int r = 0; r < 6; r++)
			{
				for (int c = 0; c < 4; c++)
				{
					Set(s, r, c, r * 10.0 + c);
				}
			}
			s.PrintSetup.PaperSize = 9;
			s.PrintSetup.Landscape = true;
			s.PrintSetup.Scale = 80;
			s.SetMargin(MarginType.LeftMargin, 1.25);
			s.Header.Center = "&P of &N";
			s.SetRowBreak(2);
			using (Bitmap bitmap = new Bitmap(2, 2))
			using (MemoryStream png = new MemoryStream())
			{
				bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
				IClientAnchor anchor = wb.GetCreationHelper().CreateClientAnchor();
				anchor.Col1 = 1;
				anchor.Row1 = 1;
				anchor.Col2 = 3;
				anchor.Row2 = 7;
				anchor.Dx1 = xlsx ? 5 * 9525 : 512;
				s.CreateDrawingPatriarch().CreatePicture(anchor, wb.AddPicture(png.ToArray(), PictureType.PNG));
			}
			wb.SetPrintArea(0, "$B$3:$C$4");
			s.RepeatingRows = new CellRangeAddress(0, 0, -1, -1);

			ViewData v = Open(wb).ViewData[0];
			Assert.Equal("A4", v.paperName);
			// Paper code 9 resolves to A4 at 210 by 297 mm, and orientation 1 is landscape.
			Assert.Equal(new[] { 210.0, 297.0 }, new[] { v.paperWidth, v.paperHeight });
			Assert.Equal(1, v.orientation);
			Assert.Equal(80, v.scale);
			Assert.Equal(1.25, v.marginLeft);
			Assert.Contains("&C&P of &N", v.headerString);
			// an .xls break names the first row of the next page
			Assert.Equal(new[] { xlsx ? 2 : 1 }, v.rowBreaks);
			// The picture anchored down to row 7 extends the rows read to 8, beyond the 6 rows
			// that hold data.
			Assert.Equal(8, v.cellHeight.Length);
			Assert.Equal(1, v.shapeCount);
			Assert.Equal(new Rectangle(1, 1, 3, 7), v.shapeInfo[0].rect);
			// xlsx offsets are in EMU, so 5 × 9525 reads back as 5 px, while the xls offset stays
			// 512.
			Assert.Equal(xlsx ? 5 : 512, v.shapeInfo[0].rectRelative.X);

			// This load applies the print area B3:C4 and the row 1 title together.
			v = Open(wb, d => d.PdfApplyPrintArea = d.ApplyPrintTitle = true).ViewData[0];
			Assert.Equal(new Point(0, 0), v.printTitleRows);
			Assert.Equal(3, v.cellWidth.Length);
			// Column A lies outside the area, so its width is 0, and three widths cover A..C.
			Assert.Equal(0, v.cellWidth[0]);
			// Row index 1, between the title row and the area, collapses to 0, while row 0 stays
			// as the title.
			Assert.Equal(new[] { xlsx ? 20 : 17, 0, xlsx ? 20 : 17, xlsx ? 20 : 17 }, v.cellHeight);
			// The cells kept are B1 and C1 from the title row, then B3, C3, B4 and C4.
			Assert.Equal(new[] { new Point(1, 0), new Point(2, 0), new Point(1, 2), new Point(2, 2), new Point(1, 3), new Point(2, 3) }, v.cellData.Select(c => c.start.Location));

			// LimitCellPosition (1,2) keeps columns 0..1 and rows 0..2, giving 2 widths, 3 heights
			// and 6 cells.
			v = Open(wb, d => d.LimitCellPosition = new Point(1, 2)).ViewData[0];
			Assert.Equal(2, v.cellWidth.Length);
			Assert.Equal(3, v.cellHeight.Length);
			Assert.Equal(6, v.cellData.Count);
		}

		[Fact]
		public void FormulasShowCacheOrRecalculatedValueAndFlagErrors()
		{
			XSSFWorkbook wb = new XSSFWorkbook();
			ISheet s = wb.CreateSheet("Data");
			Set(s, 0, 0, 1.0);
			Set(s, 0, 1, null).SetCellFormula("A1+1");
			Set(s, 0, 2, null).SetCellFormula("1/0");
			// The caches are written here. A1 then changes to 5, and D1 gets a formula with no
			// cached value.
			wb.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
			Set(s, 0, 3, null).SetCellFormula("INFO(\"numfile\")");
			s.GetRow(0).GetCell(0).SetCellValue(5);
			int attr;
			Document d = Open(wb);
			// Without ApplyFormula the stale cache of 2 is shown; with it, B1 is recalculated to
			// 6.
			Assert.Equal("2", Runs(d, Cell(d.ViewData[0], 1, 0), out attr)[0].text);
			d = Open(wb, o => o.ApplyFormula = true);
			ViewData v = d.ViewData[0];
			Assert.Equal("6", Runs(d, Cell(v, 1, 0), out attr)[0].text);
			Assert.True(Cell(v, 1, 0).isValidFormula);
			// 1/0 yields type 5 with the text #DIV/0! and is marked not valid, and D1's INFO
			// formula is marked not valid too.
			Assert.Equal(5, Cell(v, 2, 0).type);
			Assert.Equal("#DIV/0!", Runs(d, Cell(v, 2, 0), out attr)[0].text);
			Assert.False(Cell(v, 2, 0).isValidFormula);
			Assert.False(Cell(v, 3, 0).isValidFormula);
		}

		[Fact]
		public void MissingOrOtherFormatFileGivesNoSheets()
		{
			HSSFWorkbook h = new HSSFWorkbook();
			h.CreateSheet("A");
			string xls = Save(h);
			XSSFWorkbook x = new XSSFWorkbook();
			x.CreateSheet("A");
			string xlsx = Save(x);
			// In both stream modes, a missing path or a file that does not match ExcelFileType
			// gives 0 sheets and leaves ViewData empty.
			foreach (StreamMode mode in new[] { StreamMode.UseMemory, StreamMode.ReadOnly })
			{
				Document d = new Document("test", mode) { ExcelFileType = ExcelFileType.Excel2007 };
				Assert.Equal(0, d.SetViewData(xls));
				Assert.Equal(0, d.SetViewData(Path.Combine(Path.GetTempPath(), "missing.xlsx")));
				Assert.Equal(1, d.SetViewData(xlsx));
				d.ExcelFileType = ExcelFileType.Excel2003;
				Assert.Equal(0, d.SetViewData(xlsx));
				Assert.Empty(d.ViewData);
				Assert.Equal(1, d.SetViewData(xls));
				d.Dispose();
			}
			File.Delete(xls);
			File.Delete(xlsx);
		}

		[Fact]
		public void CoreOverloadsReadCurrentFollowingAndNamedSheets()
		{
			HSSFWorkbook wb = new HSSFWorkbook();
			foreach (string name in new[] { "A", "B", "C", "D" })
			{
				Set(wb.CreateSheet(name), 0, 0, name);
			}
			string path = Save(wb);
			// XlsCore is loaded before the file is deleted, and its current sheet starts as the
			// first one, A.
			XlsCore core = new XlsCore(path);
			File.Delete(path);
			Assert.Equal("A", core.SheetName);
			core.SheetName = "C";
			Document d = new Document("test", StreamMode.ReadOnly);
			Func<int, string> names = n => n + ":" + string.Join(",", d.ViewData.Select(v => v.sheetName));
			// Given only the core, just the current sheet, C, is read.
			Assert.Equal("1:C", names(d.SetViewData(core)));
			// true with start 1 reads the sheets from index 1 on: B, C and D.
			Assert.Equal("3:B,C,D", names(d.SetViewData(core, true, 1)));
			// false reads only the current sheet.
			Assert.Equal("1:C", names(d.SetViewData(core, false, 0)));
			// With the name list "a" the result is A and C: the name matches A regardless of case,
			// and C is the current sheet.
			Assert.Equal("2:A,C", names(d.SetViewData(core, true, 0, new[] { "a" })));
		}

		[Fact]
		public void FormatStringFollowsExcelFormats()
		{
			Func<double, string, string> num = (value, format) =>
			{
				int type = -1;
				bool isDate = false;
				// A text starting with \x0001 is formatted as the number. The last argument keeps
				// the marker in the result when true and drops it when false.
				return Format.FormatString("\x0001", value, format, 0, ref type, ref isDate, false);
			};
			Assert.Equal("1234.5678", num(1234.5678, "General"));
			// General keeps nine decimals here and switches to exponent form for a 12-digit
			// number.
			Assert.Equal("0.333333333", num(1.0 / 3, "General"));
			Assert.Equal("1.23457E+11", num(123456789012, "General"));
			Assert.Equal("-1,234.57", num(-1234.567, "#,##0.00"));
			Assert.Equal("00042", num(42, "00000"));
			Assert.Equal(".50", num(0.5, "#.00"));
			// A trailing comma divides by 1000, so 1234.5 becomes 1.2345 and is shown as 1.2.
			Assert.Equal("1.2", num(1234.5, "0.0,"));
			Assert.Equal("25.6%", num(0.256, "0.0%"));
			Assert.Equal("1.23E+04", num(12345.678, "0.00E+00"));
			// # ?/? turns 1.25 into 1 1/4, and ?/8 fixes the denominator, so 0.375 becomes 3/8.
			Assert.Equal("1 1/4", num(1.25, "# ?/?"));
			Assert.Equal("3/8", num(0.375, "?/8"));
			Assert.Equal("(5)", num(-5, "0;(0)"));
			Assert.Equal("zero", num(0, "0;-0;\"zero\""));
			// The [>100] condition picks which section is used.
			Assert.Equal("big", num(150, "[>100]\"big\";\"small\""));
			Assert.Equal("small", num(50, "[>100]\"big\";\"small\""));
			Assert.Equal("$1,234.00", num(1234, "[$$-409]#,##0.00"));
			// \\¥ is a literal yen sign, and _) adds a space as wide as ')'.
			Assert.Equal("¥1,234 ", num(1234, "\\¥#,##0_)"));
			Assert.Equal("2023/03/15 18:00", num(45000.75, "yyyy/mm/dd hh:mm"));
			Assert.Equal("Mar 15, 23 Wednesday", num(45000, "mmm d, yy dddd"));
			Assert.Equal("6:00:01 PM", num(45000.750009, "h:mm:ss AM/PM"));
			// [h] counts elapsed hours: 1.52 days is 36.48 h, and 0.48 h is 28.8 min, which shows
			// as 28.
			Assert.Equal("36:28", num(1.52, "[h]:mm"));
			int t = -1;
			bool date = false;
			// A null format with built-in index 14 uses that built-in format; isDate is set, and
			// the marker is kept because the last argument is true.
			Assert.Equal("\x00013/15/23", Format.FormatString("\x0001", 45000, null, 14, ref t, ref date, true));
			Assert.True(date);
			// Japanese built-in formats are not spelt out in files
			Assert.Equal("令和5年3月15日", Format.FormatString("\x0001", 45000, "reserved-0x1F", 58, ref t, ref date, false));
			// A text value, marked \x0002, takes the fourth section; type comes back as 3 and
			// isDate is cleared.
			Assert.Equal("\x0002t:abc", Format.FormatString("\x0002abc", 0, "0;-0;0;\"t:\"@", 0, ref t, ref date, true));
			Assert.Equal(3, t);
			Assert.False(date);
			// Without a marker the text is returned unchanged, and an empty string stays empty.
			Assert.Equal("abc", Format.FormatString("abc", 0, "0.00", 0, ref t, ref date, false));
			Assert.Equal("", Format.FormatString("", 0, "0.00", 0, ref t, ref date, true));
			Assert.Equal(10, Format.GetFormatColor("[Red]0"));
			// [ColorN] maps to palette index N + 7, so Color10 gives 17; [Red] gives 10, and no
			// colour gives 0.
			Assert.Equal(17, Format.GetFormatColor("[Color10]0"));
			Assert.Equal(0, Format.GetFormatColor("0.00"));
		}

		[Fact]
		public void HeaderFooterSectionsExpandCodesPerLine()
		{
			// &L, &C and &R are section indexes 0, 1 and 2, and each call passes page 2 of 5 with
			// the sheet name Sheet1.
			string source = "&LLeft &P/&N&C&\"Arial,Bold\"&14&A &&&R&KFF0000Top\nBottom";
			TextInfo left = Format.FormatHeaderFooterString(source, 0, 2, 5, "Sheet1").Single();
			Assert.Equal("Left 2/5", left.text);
			// With no font codes the left section has no font name, a size of 0 and colour index
			// 8.
			Assert.Equal(8, left.fontColor);
			Assert.Null(left.fontName);
			Assert.Equal(0, left.fontPoint);
			TextInfo center = Format.FormatHeaderFooterString(source, 1, 2, 5, "Sheet1").Single();
			// &A is the sheet name and && a literal &; &"Arial,Bold" sets the font name and bold,
			// and &14 sets the size.
			Assert.Equal("Sheet1 &", center.text);
			Assert.Equal("Arial", center.fontName);
			Assert.Equal(14, center.fontPoint);
			Assert.Equal(1, center.fontStyle);
			TextInfo[] right = Format.FormatHeaderFooterString(source, 2, 2, 5, "Sheet1");
			// A line break splits a section into runs, and the &K colour FF0000 carries onto the
			// next line as palette index 10.
			Assert.Equal(new[] { "Top", "Bottom" }, right.Select(r => r.text));
			Assert.Equal(10, right[1].fontColor);
			// Text with no section code belongs to the centre; &B and &U are consumed, and
			// underline reads 1.
			Assert.Equal("Centred", Format.FormatHeaderFooterString("&B&UCentred", 1, 1, 1, "").Single().text);
			Assert.Equal(1, Format.FormatHeaderFooterString("&B&UCentred", 1, 1, 1, "")[0].fontULine);
			// A section missing from the source, or a null source, gives no runs.
			Assert.Empty(Format.FormatHeaderFooterString("&CCentred", 0, 1, 1, ""));
			Assert.Empty(Format.FormatHeaderFooterString(null, 1, 1, 1, ""));
		}

		[Fact]
		public void PaletteComesFromTheXlsFileOrExcelsDefault()
		{
			HSSFWorkbook wb = new HSSFWorkbook();
			wb.CreateSheet("A");
			// Index 10 of the xls palette is overwritten with (1, 2, 3).
			wb.GetCustomPalette().SetColorAtIndex(10, 1, 2, 3);
			Document d = Open(wb);
			Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), d.GetPalette(10).ToArgb());
			// 0x7FFF gives black, and the unchanged index 12 keeps the default blue.
			Assert.Equal(Color.Black.ToArgb(), d.GetPalette(0x7FFF).ToArgb());
			Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), d.GetPalette(12).ToArgb());
			// Switching to Excel2007 after loading uses Excel's default palette, where index 10 is
			// red.
			d.ExcelFileType = ExcelFileType.Excel2007;
			Assert.Equal(Color.Red.ToArgb(), d.GetPalette(10).ToArgb());
			// GetColorRGB swaps the first and third bytes, so 0x0080FF becomes 0xFF8000.
			Assert.Equal(0xFF8000, Tools.GetColorRGB(0x0080FF));
		}
	}
}
