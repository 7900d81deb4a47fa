/*
 * Runs whole workbooks through PdfCreator and checks the PDFs and page images it produces. NPOI
 * builds each workbook, which is written into a temporary folder made per instance; xUnit makes a
 * new instance for each test, and Dispose deletes the folder with its contents. PdfCreator reads
 * the workbook from a path or a stream and writes to a file or a stream, and PdfPig reads the
 * pages back as words. Page events are hooked through creator.View before SaveAs or SaveImage
 * runs, and failures come back as ErrorNo values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using JalvoRia.ExcelCreator;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using UglyToad.PdfPig;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
	public class PdfOutputTests : IDisposable
	{
		/// <summary>
		/// A fresh GUID name keeps runs from sharing a folder.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "pdfout" + Guid.NewGuid().ToString("N"));

		public PdfOutputTests()
		{
			Directory.CreateDirectory(this.dir);
		}

		public void Dispose()
		{
			Directory.Delete(this.dir, true);
		}

		/// <summary>
		/// A sheet of A4 paper with text in the given (row, column) cells.
		/// </summary>
		private static ISheet AddSheet(IWorkbook wb, string name, params (int row, int col, string text)[] cells)
		{
			ISheet sheet = wb.CreateSheet(name);
			// Excel paper code 9 is A4 (NPOI's PaperSize enum is one off).
			sheet.PrintSetup.PaperSize = 9;
			// A row is created only when missing, so cells in the same row share it.
			foreach (var c in cells)
			{
				(sheet.GetRow(c.row) ?? sheet.CreateRow(c.row)).CreateCell(c.col).SetCellValue(c.text);
			}
			return sheet;
		}

		private string Write(IWorkbook wb, string name)
		{
			string path = Path.Combine(this.dir, name);
			// FileMode.Create overwrites any file of the same name.
			using (FileStream fs = new FileStream(path, FileMode.Create))
			{
				wb.Write(fs);
			}
			return path;
		}

		private static string[] Texts(PdfDocument pdf)
		{
			// Gives one string per page, its words joined by spaces, so that page order and page
			// count can be checked.
			return pdf.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToArray();
		}

		[Fact]
		public void XlsxToFileHasTextOnItsPagesPaperAndMetadata()
		{
			XSSFWorkbook wb = new XSSFWorkbook();
			// Row 150 falls past the first A4 page, so Omega is on the First sheet's last page,
			// just before the Second sheet's page.
			AddSheet(wb, "First", (0, 0, "Alpha"), (149, 0, "Omega"));
			ISheet second = AddSheet(wb, "Second", (0, 1, "Sideways"));
			// Paper code 1 is Letter, and landscape gives 792 by 612 pt against A4's 595 by 842.
			second.PrintSetup.PaperSize = 1;
			second.PrintSetup.Landscape = true;
			string output = Path.Combine(this.dir, "out.pdf");
			using (PdfCreator creator = new PdfCreator(this.Write(wb, "book.xlsx")))
			{
				creator.PdfTitle = "The title";
				creator.PdfAuthor = "An author";
				creator.PdfSubject = "A subject";
				creator.PdfApplication = "An application";
				// IsPdfSaved stays false until SaveAs succeeds.
				Assert.False(creator.IsPdfSaved);
				Assert.Equal(ErrorNo.Success, creator.SaveAs(output));
				Assert.True(creator.IsPdfSaved);
			}
			using (PdfDocument pdf = PdfDocument.Open(output))
			{
				string[] texts = Texts(pdf);
				Assert.True(texts.Length >= 3);
				Assert.Contains("Alpha", texts[0]);
				Assert.DoesNotContain("Omega", texts[0]);
				Assert.Contains("Omega", texts[texts.Length - 2]);
				Assert.Contains("Sideways", texts[texts.Length - 1]);
				Assert.Equal(595, pdf.GetPage(1).Width, 0);
				Assert.Equal(842, pdf.GetPage(1).Height, 0);
				Assert.Equal(792, pdf.GetPage(texts.Length).Width, 0);
				Assert.Equal(612, pdf.GetPage(texts.Length).Height, 0);
				Assert.Equal("The title", pdf.Information.Title);
				Assert.Equal("An author", pdf.Information.Author);
				Assert.Equal("A subject", pdf.Information.Subject);
				Assert.Equal("An application", pdf.Information.Creator);
			}
		}

		[Fact]
		public void XlsSheetTooWideForOnePageGivesTwoPages()
		{
			HSSFWorkbook wb = new HSSFWorkbook();
			ISheet sheet = AddSheet(wb, "Wide");
			IRow row = sheet.CreateRow(0);
			for (int i = 0; i < 6; i++)
			{
				// Six columns 20 characters wide are too wide for A4 portrait, so the later
				// columns move to a second page.
				sheet.SetColumnWidth(i, 20 * 256);
				row.CreateCell(i).SetCellValue("Col" + i);
			}
			MemoryStream output = new MemoryStream();
			using (PdfCreator creator = new PdfCreator(this.Write(wb, "wide.xls"), StreamMode.ReadOnly))
			{
				Assert.Equal(ErrorNo.Success, creator.SaveAs(output));
			}
			using (PdfDocument pdf = PdfDocument.Open(output.ToArray()))
			{
				string[] texts = Texts(pdf);
				Assert.Equal(2, texts.Length);
				Assert.Contains("Col0", texts[0]);
				Assert.DoesNotContain("Col5", texts[0]);
				Assert.Contains("Col5", texts[1]);
			}
		}

		[Fact]
		public void StreamSourceToPasswordProtectedPdf()
		{
			XSSFWorkbook wb = new XSSFWorkbook();
			AddSheet(wb, "Secret", (1, 1, "Hidden"));
			// The bytes are copied into memory, so the workbook arrives as a stream with no file
			// behind it.
			MemoryStream source = new MemoryStream(File.ReadAllBytes(this.Write(wb, "secret.xlsx")));
			// The whole stream is read, wherever its position stands.
			source.Seek(0, SeekOrigin.End);
			MemoryStream output = new MemoryStream();
			using (PdfCreator creator = new PdfCreator(source, ExcelFileType.Excel2007))
			{
				creator.PdfUserPassword = "user";
				creator.PdfOwnerPassword = "owner";
				Assert.Equal(ErrorNo.Success, creator.SaveAs(output));
			}
			byte[] bytes = output.ToArray();
			// Without the user password the text cannot be read.
			Assert.ThrowsAny<Exception>(() => Texts(PdfDocument.Open(bytes)));
			using (PdfDocument pdf = PdfDocument.Open(bytes, new ParsingOptions { Password = "user" }))
			{
				Assert.Contains("Hidden", Texts(pdf)[0]);
			}
		}

		/// <summary>
		/// Three A4 pages: the title row, a footer with the page numbers, and a red cell on the
		/// first page.
		/// </summary>
		private string ThreePages(string name)
		{
			XSSFWorkbook wb = new XSSFWorkbook();
			// Rows 0, 60 and 120 fall on three separate A4 pages.
			ISheet sheet = AddSheet(wb, "Pages", (0, 0, "Heading"), (60, 0, "Middle"), (120, 0, "Last"));
			// Row 1 repeats on every printed page, and the footer shows the page number and the
			// total.
			sheet.RepeatingRows = CellRangeAddress.ValueOf("1:1");
			sheet.Footer.Center = "Page &P of &N";
			ICellStyle red = wb.CreateCellStyle();
			red.FillPattern = FillPattern.SolidForeground;
			((XSSFCellStyle)red).SetFillForegroundColor(new XSSFColor(new byte[] { 255, 0, 0 }));
			// B1 gets a red fill, which is sampled in the page images.
			sheet.GetRow(0).CreateCell(1).CellStyle = red;
			return this.Write(wb, name);
		}

		[Fact]
		public void PageEventStopEndsThePdfAndTitlesAndFootersRepeat()
		{
			List<int> totals = new List<int>();
			MemoryStream output = new MemoryStream();
			using (PdfCreator creator = new PdfCreator(this.ThreePages("three.xlsx"), StreamMode.UseMemory, ExcelFileType.Excel2007))
			{
				// ApplyPrintTitle must be on for the repeating row to appear on the later pages.
				creator.ApplyPrintTitle = true;
				creator.View.PDFPageSaved += (s, e) =>
				{
					totals.Add(e.TotalPage);
					// Setting Stop on page 2 keeps that page but writes no later one, while
					// TotalPage still reports all 3.
					e.Stop = e.PageNumber == 2;
				};
				Assert.Equal(ErrorNo.Success, creator.SaveAs(output));
			}
			Assert.Equal(new[] { 3, 3 }, totals);
			using (PdfDocument pdf = PdfDocument.Open(output.ToArray()))
			{
				string[] texts = Texts(pdf);
				Assert.Equal(2, texts.Length);
				// The footer keeps the full total of 3 even though only two pages are written.
				Assert.Contains("Page 1 of 3", texts[0]);
				Assert.Contains("Heading", texts[1]);
				Assert.Contains("Middle", texts[1]);
				Assert.Contains("Page 2 of 3", texts[1]);
			}
		}

		[Fact]
		public void SaveImageRaisesOnePagePerEventAndStops()
		{
			List<int> pages = new List<int>();
			Color fill = Color.Empty, canvas = Color.Empty;
			Bitmap blue = new Bitmap(10, 10);
			using (Graphics g = Graphics.FromImage(blue))
			{
				g.Clear(Color.Blue);
			}
			MemoryStream png = new MemoryStream();
			blue.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			string path = this.ThreePages("images.xlsx");
			using (PdfCreator creator = new PdfCreator(path))
			{
				// PdfQuality is the image dpi, so A4's 210 mm at 96 dpi gives 210 / 25.4 × 96 ≈
				// 794 px.
				creator.PdfQuality = 96;
				// The canvas picture goes at column 1, row 2 (B3), with a size of 40 by 40.
				creator.CanvasImages = new List<CanvasImage> { new CanvasImage { imageType = Type.Png, imageBinary = png.ToArray(), x = 1, y = 2, width = 40, height = 40 } };
				creator.View.ImagePageSaved += (s, e) =>
				{
					pages.Add(e.PageNumber);
					Assert.Equal(3, e.TotalPage);
					Assert.Equal(794, e.Image.Width);
					Bitmap image = (Bitmap)e.Image;
					// Row tops start at y 72 and rows are 20 px high, so 72 + 10 is the middle of
					// row 1 and 72 + 60 the middle of row 3.
					if (e.PageNumber == 1)
					{
						// B1 starts after the left margin (0.7 in) and column A (64 px).
						fill = image.GetPixel(67 + 64 + 20, 72 + 10);
						// The picture at B3, two rows further down.
						canvas = image.GetPixel(67 + 64 + 20, 72 + 2 * 20 + 20);
					}
				};
				Assert.Equal(ErrorNo.SUCCESS, creator.SaveImage());
			}
			Assert.Equal(new[] { 1, 2, 3 }, pages);
			Assert.Equal(Color.Red.ToArgb(), fill.ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), canvas.ToArgb());

			pages.Clear();
			using (PdfCreator creator = new PdfCreator(path))
			{
				// At 48 dpi, with Stop set in the first event, only page 1 is produced.
				creator.PdfQuality = 48;
				creator.View.ImagePageSaved += (s, e) =>
				{
					pages.Add(e.PageNumber);
					e.Stop = true;
				};
				creator.SaveImage();
			}
			Assert.Equal(new[] { 1 }, pages);
		}

		[Fact]
		public void UnreadableSourcesAndUnwritableTargetsGiveErrors()
		{
			string missing = Path.Combine(this.dir, "missing.xlsx");
			using (PdfCreator creator = new PdfCreator(missing))
			{
				// A missing path does not fail the constructor; SaveAs reports it when it reads
				// the source.
				Assert.Equal(ErrorNo.INVALID_EXCEL_FILE, creator.SaveAs(Path.Combine(this.dir, "missing.pdf")));
				Assert.False(creator.IsPdfSaved);
			}
			string junk = Path.Combine(this.dir, "junk.xls");
			File.WriteAllText(junk, "not a workbook");
			using (PdfCreator creator = new PdfCreator(junk))
			{
				Assert.Equal(ErrorNo.INVALID_EXCEL_FILE, creator.SaveAs(new MemoryStream()));
			}
			XSSFWorkbook wb = new XSSFWorkbook();
			AddSheet(wb, "Ok", (0, 0, "Fine"));
			using (PdfCreator creator = new PdfCreator(this.Write(wb, "ok.xlsx")))
			{
				// A read-only target stream gives NoProperPtr, and IsPdfSaved stays false.
				Assert.Equal(ErrorNo.NoProperPtr, creator.SaveAs(new MemoryStream(new byte[0], false)));
				Assert.False(creator.IsPdfSaved);
			}
			// An empty sheet has nothing to print, and a PDF cannot be saved without a page.
			XSSFWorkbook empty = new XSSFWorkbook();
			AddSheet(empty, "Empty");
			using (PdfCreator creator = new PdfCreator(this.Write(empty, "empty.xlsx")))
			{
				Assert.Equal(ErrorNo.OUTSIDE_PRINT_AREA, creator.SaveAs(new MemoryStream()));
			}
		}
	}
}
