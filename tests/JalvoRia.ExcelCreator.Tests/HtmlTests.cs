/*
 * Renders spreadsheets to HTML and checks fragments of the produced markup. Build writes a small
 * workbook with NPOI to a temporary file, HtmlCreator reads it back, and the asserts search the
 * output, often through Td so that a style check only looks at one cell's tag. Where a test needs
 * control over paging, it drives Document and View directly, and MakeItem lays out page rectangles
 * before GetHtmlPage renders them. TableCreator is tested on its own for merges, per-cell settings
 * and their removal, input cells and reference data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using JalvoRia.Html;
using NPOI.HSSF.UserModel;
using NPOI.OpenXmlFormats.Spreadsheet;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;
using BorderStyle = JalvoRia.Html.BorderStyle;
using ValueType = JalvoRia.Html.ValueType;

namespace JalvoRia.ExcelCreator.Tests
{
	public class HtmlTests
	{
		/// <summary>
		/// A workbook file built by NPOI: sheet "S1" (and "S2") with what fill adds.
		/// </summary>
		private static string Build(string ext, Action<IWorkbook, ISheet> fill)
		{
			// The extension alone picks the format: ".xls" gives the binary HSSF workbook and any
			// other value gives the XSSF one.
			IWorkbook book = ext == ".xls" ? (IWorkbook)new HSSFWorkbook() : new XSSFWorkbook();
			ISheet sheet = book.CreateSheet("S1");
			// S2 is made before fill runs, so it always exists with "other's" in A1; the
			// apostrophe lets tests check how quotes are escaped in HTML and in reference data.
			book.CreateSheet("S2").CreateRow(0).CreateCell(0).SetCellValue("other's");
			fill(book, sheet);
			// A GUID name gives each call its own file; the calling test deletes it.
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
			using (FileStream fs = File.Create(path))
			{
				book.Write(fs);
			}
			return path;
		}

		private static ICell Cell(ISheet sheet, int row, int col)
		{
			// Gets or creates the row and then the cell, so a second call for the same position
			// returns the cell made by the first one, which lets a test set a value and then a
			// style on one cell.
			IRow r = sheet.GetRow(row) ?? sheet.CreateRow(row);
			return r.GetCell(col) ?? r.CreateCell(col);
		}

		private static string Td(string html, string text)
		{
			// Matches a td opening tag, any tags right after it (such as an input or an anchor)
			// and then the text, so an assert on style only sees that cell's tag; with no match
			// the result is empty and a Contains assert fails.
			return Regex.Match(html, "<td[^>]*>(<[^>]*>)*" + Regex.Escape(text)).Value;
		}

		[Theory]
		[InlineData(".xlsx")]
		[InlineData(".xls")]
		public void GetHtmlShowsTheSheet(string ext)
		{
			string path = Build(ext, (book, sheet) =>
			{
				Cell(sheet, 0, 0).SetCellValue("Hello world");
				Cell(sheet, 0, 1).SetCellValue(12.5);
				Cell(sheet, 2, 0).SetCellValue("merged");
				sheet.AddMergedRegion(new CellRangeAddress(2, 2, 0, 1));
				ICellStyle style = book.CreateCellStyle();
				style.FillForegroundColor = IndexedColors.Yellow.Index;
				style.FillPattern = FillPattern.SolidForeground;
				IFont font = book.CreateFont();
				font.IsBold = true;
				style.SetFont(font);
				Cell(sheet, 1, 0).SetCellValue("yellow");
				Cell(sheet, 1, 0).CellStyle = style;
				ICellStyle pattern = book.CreateCellStyle();
				pattern.FillPattern = FillPattern.ThinHorizontalBands;
				pattern.FillForegroundColor = IndexedColors.Red.Index;
				Cell(sheet, 1, 1).SetCellValue("striped");
				Cell(sheet, 1, 1).CellStyle = pattern;
				Cell(sheet, 3, 0).SetCellValue("link");
				// One Url link has an http address and the next has a javascript: address; the
				// asserts expect only the first to become an anchor and the second to stay plain
				// text.
				Cell(sheet, 3, 0).Hyperlink = book.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
				Cell(sheet, 3, 0).Hyperlink.Address = "http://example.com/";
				Cell(sheet, 3, 1).SetCellValue("script");
				Cell(sheet, 3, 1).Hyperlink = book.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
				Cell(sheet, 3, 1).Hyperlink.Address = "javascript:alert(1)";
				// A blank 4×4 PNG anchored from column 2, row 1 to column 3, row 3, which the
				// output should carry as a PNG data URL.
				using (Bitmap bmp = new Bitmap(4, 4))
				using (MemoryStream ms = new MemoryStream())
				{
					bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					IClientAnchor anchor = book.GetCreationHelper().CreateClientAnchor();
					anchor.Col1 = 2; anchor.Row1 = 1; anchor.Col2 = 3; anchor.Row2 = 3;
					sheet.CreateDrawingPatriarch().CreatePicture(anchor, book.AddPicture(ms.ToArray(), PictureType.PNG));
				}
			});
			using (HtmlCreator creator = new HtmlCreator(path))
			{
				string html = creator.GetHtml("t");
				// Spaces in cell text come out as &nbsp;.
				Assert.Contains(">Hello&nbsp;world</td>", html);
				Assert.Contains("text-align:right;", Td(html, "12.5"));
				Assert.Contains("colspan=\"2\"", Td(html, "merged"));
				Assert.Contains("background-color:#FFFF00;", Td(html, "yellow"));
				Assert.Contains("font-weight:bold;", Td(html, "yellow"));
				// The striped fill is expected as a class named after its pattern, while the page
				// also holds a BMP data URL background-image.
				Assert.Matches("class=\"cellpattern11-[^\"]*\"", Td(html, "striped"));
				Assert.Contains("background-image:url(\"data:image/bmp;base64,", html);
				Assert.Contains("<a href=\"http://example.com/\" target=\"_blank\">link</a>", html);
				Assert.Contains(">script</td>", html);
				Assert.Contains("src=\"data:image/png;base64,", html);
			}
			File.Delete(path);
		}

		[Fact]
		public void SaveAsWritesAWholePage()
		{
			string path = Build(".xlsx", (book, sheet) => Cell(sheet, 0, 0).SetCellValue("saved"));
			string html = Path.ChangeExtension(path, ".html");
			using (HtmlCreator creator = new HtmlCreator(path))
			{
				creator.HtmlTitle = "My title";
				creator.AddHeader(new[] { "<meta name=\"x\" content=\"y\">" });
				creator.ScriptPath = "js";
				// Bad targets return error codes instead of throwing: a null stream and an empty
				// file name each have their own code.
				Assert.Equal(ErrorNo.NoProperPtr, creator.SaveAs((Stream)null));
				Assert.Equal(ErrorNo.NoFileName, creator.SaveAs(""));
				Assert.Equal(ErrorNo.Success, creator.SaveAs(html));
			}
			string page = File.ReadAllText(html);
			Assert.StartsWith("<!DOCTYPE html>", page);
			// The title comes first, then each added header line, each one ending in a newline.
			Assert.Contains("<title>My title</title>\n<meta name=\"x\" content=\"y\">\n", page);
			// ScriptPath "js" gains a slash before the script file name.
			Assert.Contains("src=\"js/tablecreator.js\"", page);
			Assert.Contains(">saved</td>", page);
			Assert.EndsWith("</table>\n</body>\n</html>\n", page);

			using (HtmlCreator creator = new HtmlCreator(path))
			using (MemoryStream ms = new MemoryStream())
			{
				// DocType switches only the doctype line here; the page is written to a stream
				// instead of a file.
				creator.DocType = DocType.HTML4;
				Assert.Equal(ErrorNo.Success, creator.SaveAs(ms));
				// A leading byte-order mark is trimmed before the check, so the assert holds
				// whether or not SaveAs writes one.
				Assert.StartsWith("<!DOCTYPE HTML PUBLIC", System.Text.Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF'));
			}
			File.Delete(path);
			File.Delete(html);
		}
		[Fact]
		public void GetHtmlArrayGivesPagesWithHeadersOrSheets()
		{
			string path = Build(".xls", (book, sheet) =>
			{
				// Widths count 1/256 of a character, so these are two 50-character columns; the
				// asserts expect them to split S1 into two pages across.
				sheet.SetColumnWidth(0, 50 * 256);
				sheet.SetColumnWidth(1, 50 * 256);
				Cell(sheet, 0, 0).SetCellValue("left");
				Cell(sheet, 0, 1).SetCellValue("right");
				// &P and &N are replaced by the page number and the page count, giving "1 of 2"
				// and "2 of 2".
				sheet.Header.Center = "Report &P of &N";
			});
			using (HtmlCreator creator = new HtmlCreator(path))
			{
				List<string> pages = creator.GetHtmlArray("t");
				// Two pages for S1 and one for S2; table ids carry the sheet index and then either
				// _header or _P with the page index.
				Assert.Equal(3, pages.Count);
				Assert.Contains("<table id=\"t_S0_header\"", pages[0]);
				Assert.Contains("Report&nbsp;1&nbsp;of&nbsp;2", pages[0]);
				Assert.Contains("Report&nbsp;2&nbsp;of&nbsp;2", pages[1]);
				Assert.Contains(">right</td>", pages[1]);
				Assert.Contains("<table id=\"t_S1_P0\"", pages[2]);
			}
			using (HtmlCreator creator = new HtmlCreator(path))
			{
				// With these arguments the test expects one entry holding S2, with its apostrophe
				// written as &#39;.
				List<string> sheets = creator.GetHtmlArray("t", 1, false);
				Assert.Single(sheets);
				Assert.Contains(">other&#39;s</td>", sheets[0]);
			}
			File.Delete(path);
		}

		[Fact]
		public void GetHtmlPageStartsWithThePaperAttributes()
		{
			string path = Build(".xlsx", (book, sheet) =>
			{
				// The asserts only check that the paper name written for this size holds 297.
				sheet.PrintSetup.PaperSize = 9;
				// The break after row 0 puts "one" and "two" on separate pages.
				sheet.SetRowBreak(0);
				Cell(sheet, 0, 0).SetCellValue("one");
				Cell(sheet, 1, 0).SetCellValue("two");
				sheet.Footer.Right = "&P/&N";
			});
			Document document = new Document("t", StreamMode.UseMemory);
			document.ExcelFileType = ExcelFileType.Excel2007;
			document.SetViewData(path);
			document.Close();
			View view = new View();
			view.Document = document;
			List<PageData> pages = null;
			// MakeItem lays out the page rectangles of ViewData[0]; pages starts as null and is
			// filled through ref.
			view.MakeItem(document.ViewData[0], 0, ref pages);
			// Passing 3 and 9 makes the second page's footer read 4/9 rather than 2/2, so the
			// footer numbers follow these arguments and not the sheet's own page count; only the
			// first page gets the AdvPaperAttribute comment.
			List<string> html = new HtmlCreator(view, document).GetHtmlPage(document.ViewData[0], "t", true, 3, 9);
			Assert.Equal(2, html.Count);
			Assert.Matches("^<!--AdvPaperAttribute:{\"Orientation\":0,\"PaperName\":.*297.*-->\n<style", html[0]);
			Assert.DoesNotContain("AdvPaperAttribute", html[1]);
			Assert.Contains(">two</td>", html[1]);
			Assert.Contains("4/9", html[1]);
			document.Dispose();
			File.Delete(path);
		}

		[Fact]
		public void ScriptStringAddsSlashAndPrintScriptOnlyWhenAsked()
		{
			HtmlCreator creator = new HtmlCreator();
			// The path may be given with or without a trailing slash and the result never doubles
			// it; print() is added only when the flag is true.
			string plain = creator.GetScriptString("js", false);
			Assert.Contains("src=\"js/tablecreator.js\"", plain);
			Assert.DoesNotContain("print();", plain);
			string print = creator.GetScriptString("js/", true);
			Assert.Contains("src=\"js/formula.js\"", print);
			Assert.DoesNotContain("js//", print);
			Assert.Contains("print();", print);
		}

		[Fact]
		public void GetDefaultHtmlDrawsTheEmptyGrid()
		{
			// The 4 columns include the row-header column: 30px for it and 72px for each of A to
			// C, with rows 30px high and header cells shaded #DFE3E8.
			string html = new HtmlCreator().GetDefaultHtml(4, 3);
			Assert.Contains("<colgroup><col style=\"width:30px\" /><col style=\"width:72px\" /><col style=\"width:72px\" /><col style=\"width:72px\" /></colgroup>", html);
			Assert.Matches("<thead>\n<tr style=\"height:30px;\"><th [^>]*></th><th [^>]*>A</th><th [^>]*>B</th><th [^>]*>C</th></tr>\n</thead>", html);
			Assert.Matches("<tr style=\"height:30px;\"><th [^>]*background-color:#DFE3E8;[^>]*>2</th><td></td><td></td><td></td></tr>", html);
		}

		[Theory]
		[InlineData(".xlsx")]
		[InlineData(".xls")]
		public void EditModeMakesInputsAndValidationLists(string ext)
		{
			string path = Build(ext, (book, sheet) =>
			{
				// In EditMode 1 a cleared lock is what turns a cell into an input; B1 keeps the
				// default lock and stays plain text.
				ICellStyle open = book.CreateCellStyle();
				open.IsLocked = false;
				Cell(sheet, 0, 0).SetCellValue(7);
				Cell(sheet, 0, 0).CellStyle = open;
				Cell(sheet, 0, 1).SetCellValue("locked");
				Cell(sheet, 1, 0).SetCellValue("No");
				Cell(sheet, 1, 0).CellStyle = open;
				// With ReCalcValue the formula is evaluated, so 7*2 gives the expected value 14,
				// and the formula text goes into data-formula.
				Cell(sheet, 2, 0).SetCellFormula("A1*2");
				IDataValidationHelper helper = sheet.GetDataValidationHelper();
				sheet.AddValidationData(helper.CreateValidation(helper.CreateExplicitListConstraint(new[] { "Yes", "No" }), new CellRangeAddressList(1, 1, 0, 0)));
				ISheetConditionalFormatting cf = sheet.SheetConditionalFormatting;
				// The rule is value greater than 5, and 7 meets it, so A1's td is expected to
				// carry color:#FF0000.
				IConditionalFormattingRule rule = cf.CreateConditionalFormattingRule(ComparisonOperator.GreaterThan, "5");
				rule.CreateFontFormatting().FontColorIndex = IndexedColors.Red.Index;
				cf.AddConditionalFormatting(new[] { new CellRangeAddress(0, 0, 0, 0) }, rule);
			});
			using (HtmlCreator creator = new HtmlCreator(path))
			{
				creator.EditMode = 1;
				creator.ReCalcValue = true;
				string html = creator.GetHtml("t");
				Assert.Matches("<td[^>]*color:#FF0000;[^>]*><input type=\"text\" value=\"7\" data-type=\"numeric\"", html);
				Assert.Contains(">locked</td>", html);
				Assert.Contains("<select data-type=\"list\" data-format=\";Yes;No\"><option>Yes</option><option selected=\"selected\">No</option></select>", html);
				Assert.Matches("value=\"14\" data-type=\"numeric\"[^>]* data-formula=\"A1\\*2\"", html);
			}
			using (HtmlCreator creator = new HtmlCreator(path))
			{
				creator.EditMode = 99;
				creator.RefSheets = new[] { "S1", "S2" };
				string html = creator.GetHtml("t");
				Assert.Contains("value=\"locked\" data-type=\"text\"", html);
				Assert.Contains("refSheets[\"S2\"] = [[\"other\\u0027s\"]];", html);
			}
			File.Delete(path);
		}

		[Fact]
		public void PagesGetTheirOwnFormatsValidationsLinksAndPictures()
		{
			string path = Build(".xlsx", (book, sheet) =>
			{
				// Page 0 holds row 0 (B1 = 50000) and page 1 holds rows 1 to 4, whose B values are
				// 1, 2, 20000 and 4.
				sheet.SetRowBreak(0);
				Cell(sheet, 0, 1).SetCellValue(50000);
				for (int row = 1; row <= 4; row++)
				{
					Cell(sheet, row, 1).SetCellValue(row == 3 ? 20000 : row);
				}
				sheet.GetRow(1).HeightInPoints = 60;
				Cell(sheet, 2, 1).Hyperlink = book.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
				Cell(sheet, 2, 1).Hyperlink.Address = "http://example.com/";
				IClientAnchor anchor = book.GetCreationHelper().CreateClientAnchor();
				// Anchored from row 2 to row 4, the picture covers rows 2 and 3; the assert
				// expects it to be 40px high.
				anchor.Col1 = 2; anchor.Row1 = 2; anchor.Col2 = 3; anchor.Row2 = 4;
				sheet.CreateDrawingPatriarch().CreatePicture(anchor, book.AddPicture(PdfGraphicsTests.Png(), PictureType.PNG));
				Cell(sheet, 2, 0).SetCellValue("Yes");
				IDataValidationHelper helper = sheet.GetDataValidationHelper();
				sheet.AddValidationData(helper.CreateValidation(helper.CreateExplicitListConstraint(new[] { "Yes", "No" }), new CellRangeAddressList(2, 2, 0, 0)));
				ISheetConditionalFormatting cf = sheet.SheetConditionalFormatting;
				IConditionalFormattingRule rule = cf.CreateConditionalFormattingRule(ComparisonOperator.GreaterThan, "10000");
				rule.CreatePatternFormatting().FillBackgroundColor = IndexedColors.BrightGreen.Index;
				// Only B2:B5 has the greater-than-10000 rule, so 50000 on page 0 stays unshaded
				// and 20000 is the one green cell on page 1.
				cf.AddConditionalFormatting(new[] { new CellRangeAddress(1, 4, 1, 1) }, rule);
				// A number format on a cell that holds nothing.
				IConditionalFormattingRule empty = cf.CreateConditionalFormattingRule("TRUE");
				// PutDxf's return value, less one, is used as the zero-based dxfId of the second
				// conditional-formatting block, which holds the TRUE rule on D5.
				int dxf = ((XSSFWorkbook)book).GetStylesSource().PutDxf(new CT_Dxf { numFmt = new CT_NumFmt { numFmtId = 200, formatCode = "0.00" } });
				cf.AddConditionalFormatting(new[] { new CellRangeAddress(4, 4, 3, 3) }, empty);
				((XSSFSheet)sheet).GetCTWorksheet().conditionalFormatting[1].cfRule[0].dxfId = (uint)dxf - 1;
			});
			using (HtmlCreator creator = new HtmlCreator(path))
			{
				creator.EditMode = 99;
				List<string> pages = creator.GetHtmlArray("t");
				// The link on B3 shows its value 2 on page 1.
				Assert.Contains("target=\"_blank\">2</a>", pages[1]);
				Assert.Matches("<img [^>]*;height:40px\"", pages[1]);
				Assert.DoesNotContain("#00FF00", pages[0]);
				// The list validation on A3 belongs to page 1 only, so page 0 has no select.
				Assert.DoesNotContain("<select", pages[0]);
				Assert.Single(Regex.Matches(pages[1], "#00FF00"));
				Assert.Matches("<td[^>]*background-color:#00FF00;[^>]*><input type=\"text\" value=\"20000\"", pages[1]);
				Assert.Contains("<select data-type=\"list\" data-format=\";Yes;No\"><option selected=\"selected\">Yes</option><option>No</option></select>", pages[1]);
			}
			File.Delete(path);
		}

		[Fact]
		public void GetPatternDrawsForeAndBackColours()
		{
			View view = new View();
			view.Document = new Document("t", StreamMode.UseMemory);
			view.Document.ExcelFileType = ExcelFileType.Excel2007;
			// Pattern 1 is expected to give no bitmap at all.
			Assert.Null(view.GetPattern(1, 0xFF, 0));
			using (Bitmap bmp = view.GetPattern(13, 0x0000FF, 0xFF0000))
			{
				Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
			}
			// With Excel2003 set, the colour arguments 10 and 9 are expected to draw red and
			// white.
			view.Document.ExcelFileType = ExcelFileType.Excel2003;
			using (Bitmap bmp = view.GetPattern(2, 10, 9))
			{
				Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(1, 0).ToArgb());
			}
		}

		[Fact]
		public void TableMergesAndThrowsOnOverlap()
		{
			TableCreator table = new TableCreator("t", 3, 3, 0, 0, 0, 0);
			// The arguments read as column, row, width and height: the third merge covers column 2
			// down all three rows and shows as rowspan 3 next to the 2×2 cell.
			table.ConbineCell(0, 0, 2, 2);
			// A merge that overlaps an earlier one throws, and the table keeps its first merge.
			Assert.Throws<ArgumentException>(() => table.ConbineCell(1, 1, 2, 1));
			table.ConbineCell(2, 0, 1, 3);
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 0, 0, "m");
			string html = table.GetHTML(0, 0, false, true);
			Assert.Contains("<td colspan=\"2\" rowspan=\"2\">m</td><td rowspan=\"3\"></td>", html);
			// Row 1 is all covered; row 2 holds the two cells left of the tall merge.
			Assert.Equal(4, Regex.Matches(html, "<td").Count);
		}

		[Fact]
		public void TableDeleteUndoesSet()
		{
			TableCreator table = new TableCreator("t", 2, 1, 0, 0, 0, 0);
			// A set with SelectMethod.All goes into the table-wide CSS rule, not onto one cell.
			table.SetBorder(SelectMethod.All, TableZone.All, 0, 0, 0, "1px", "#000000", BorderStyle.Solid);
			table.SetClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "a", true);
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 0, 0, "v");
			string before = table.GetHTML(0, 0, false, true);
			table.SetBorderTop(SelectMethod.Format, TableZone.All, 0, 0, 0, "2px", "#FF0000", BorderStyle.Dashed);
			table.SetBackGroundColor(SelectMethod.Format, TableZone.All, 0, 0, 0, "#00FF00");
			// Setting "a" a second time still shows it only once in the class list.
			table.SetClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "a", true);
			table.SetClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "b", true);
			table.SetValueType(SelectMethod.Format, TableZone.All, 0, 0, 0, ValueType.Text);
			string set = table.GetHTML(0, 0, false, true);
			Assert.Contains("class=\"a b\" style=\"border-top:2px dashed #FF0000;background-color:#00FF00;\"><input type=\"text\" value=\"v\"", set);
			table.DeleteBorderTop(SelectMethod.Format, TableZone.All, 0, 0, 0);
			// The colour passed here differs from the one that was set, yet the background is
			// still removed.
			table.DeleteBackGroundColor(SelectMethod.Format, TableZone.All, 0, 0, 0, "#000000");
			// before already holds "a" from the first SetClass, so ending equal to before means
			// "a" remains after this delete.
			table.DeleteClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "a", false);
			table.DeleteClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "b", true);
			table.DeleteValueType(SelectMethod.Format, TableZone.All, 0, 0, 0, ValueType.Text);
			Assert.Equal(before, table.GetHTML(0, 0, false, true));
			// The all-level border is not touched by a cell's Delete.
			Assert.Contains("td,#t th{white-space:nowrap;padding:0 2px;border-top:1px solid #000000;", before);
		}

		[Fact]
		public void TableInputCellsAndReferenceJson()
		{
			TableCreator table = new TableCreator("t", 3, 1, 0, 0, 0, 0);
			// The All-level Formula type reaches every cell; the cell-level types override it for
			// the first two rows.
			table.SetValueType(SelectMethod.All, TableZone.All, 0, 0, 0, ValueType.Formula);
			table.SetValueType(SelectMethod.Format, TableZone.All, 0, 0, 0, ValueType.List);
			table.SetFormat(SelectMethod.Format, TableZone.All, 0, 0, 0, ";Yes;No");
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 0, 0, "No");
			table.SetValueType(SelectMethod.Format, TableZone.All, 0, 1, 0, ValueType.MultiLineFormula);
			// Inside the textarea, <BR> becomes a newline while &amp; is kept as written.
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 1, 0, "a&amp;b<BR>c");
			table.SetFormula(SelectMethod.Format, TableZone.All, 0, 2, 0, "SUM(A1:B1)");
			table.SetVerify(SelectMethod.Format, TableZone.All, 0, 2, 0, "1/10");
			// The image goes into a relatively positioned td as an absolutely positioned img,
			// offset 3px left and 4px down and sized 20 by 10.
			table.AddImage(2, 0, 3, 4, "20", "10", "p.png", "img1");
			table.AddReferenceVariable("Sheet 2", new JsonValue { Rows = new List<List<object>> { new List<object> { "it's \"x\"", 1.5, 2 } } }.GetJsonValue());
			string html = table.GetHTML(0, 0, false, true);
			Assert.Contains("<select data-type=\"list\" data-format=\";Yes;No\"><option>Yes</option><option selected=\"selected\">No</option></select>", html);
			Assert.Contains("<textarea data-type=\"multilineformula\">a&amp;b\nc</textarea>", html);
			Assert.Contains("<td style=\"position:relative;\"><img id=\"img1\" src=\"p.png\" style=\"position:absolute;z-index:1;left:3px;top:4px;width:20px;height:10px\" /><input type=\"text\" value=\"\" data-type=\"formula\" data-formula=\"SUM(A1:B1)\" data-verify=\"1/10\" /></td>", html);
			Assert.Contains("refSheets[\"Sheet 2\"] = [[\"it\\u0027s \\\"x\\\"\",1.5,2]];", html);
		}

		[Fact]
		public void MakeItemSplitsPagesDownThenAcross()
		{
			View view = new View();
			view.Document = new Document("t", StreamMode.UseMemory);
			// A4 portrait less 0.7 + 0.7 inch margins leaves 659 px across, 978 px down.
			ViewData data = new ViewData { paperWidth = 210, paperHeight = 297, scale = 50 };
			data.cellWidth = new int[] { 400, 400, 400 };
			data.cellHeight = new int[] { 20, 20, 20, 20 };
			data.rowBreaks = new int[] { 1 };
			List<PageData> pages = null;
			// Scale 50 halves each width to 200 and writes the result back into cellWidth. Three
			// columns need 600 of the 659 px, so they fit across, and the break after row 1 splits
			// the sheet down into two pages. Each rectangle reads first column, first row, last
			// column, last row.
			view.MakeItem(data, 2, ref pages);
			Assert.Equal(new[] { 200, 200, 200 }, data.cellWidth);
			Assert.Equal(new[] { new Rectangle(0, 0, 2, 1), new Rectangle(0, 2, 2, 3) }, data.pageRect);
			Assert.Equal(2, pages.Count);
			// The list passed by ref gets one entry per page, each tagged with its page index and
			// with the sheet index given to MakeItem.
			Assert.Equal(1, pages[1].pageIndex);
			Assert.Equal(2, pages[1].sheetIndex);

			// At 100 % the columns no longer fit two by two; landscape gives 988 px across.
			data = new ViewData { paperWidth = 210, paperHeight = 297 };
			data.cellWidth = new int[] { 400, 400, 400 };
			data.cellHeight = new int[] { 20, 20 };
			// At full width two 400px columns need 800 px, more than 659, so each column gets its
			// own page.
			view.MakeItem(data, 3, ref pages);
			Assert.Equal(new[] { new Rectangle(0, 0, 0, 1), new Rectangle(1, 0, 1, 1), new Rectangle(2, 0, 2, 1) }, data.pageRect);
			data = new ViewData { paperWidth = 210, paperHeight = 297, orientation = 1 };
			data.cellWidth = new int[] { 400, 400, 400 };
			data.cellHeight = new int[] { 20, 20 };
			// Landscape's 988 px holds two columns (800) and then one, giving two pages; they are
			// added to the five already in the list, for seven.
			view.MakeItem(data, 4, ref pages);
			Assert.Equal(2, data.pageRectCount);
			Assert.Equal(7, pages.Count);

			// A print-title column takes room on the pages after it only when applied.
			data = new ViewData { paperWidth = 210, paperHeight = 297, printTitleColumns = new Point(0, 0) };
			data.cellWidth = new int[] { 300, 300, 300, 300 };
			data.cellHeight = new int[] { 20 };
			// Without ApplyPrintTitle, 300+300 fits in 659 but a third column would reach 900, so
			// there are two pages.
			view.MakeItem(data, 5, ref pages);
			Assert.Equal(2, data.pageRectCount);
			view.Document.ApplyPrintTitle = true;
			// cellWidth is filled again because MakeItem writes the widths it uses back into it.
			data.cellWidth = new int[] { 300, 300, 300, 300 };
			// With the title applied, each later page starts with column 0's 300px and has room
			// for one more column, giving pages of columns 0–1, then 2, then 3.
			view.MakeItem(data, 5, ref pages);
			Assert.Equal(new[] { new Rectangle(0, 0, 1, 0), new Rectangle(2, 0, 2, 0), new Rectangle(3, 0, 3, 0) }, data.pageRect);

			data = new ViewData();
			// With no columns or rows, no page is made.
			view.MakeItem(data, 6, ref pages);
			Assert.Equal(0, data.pageRectCount);
		}
	}
}
