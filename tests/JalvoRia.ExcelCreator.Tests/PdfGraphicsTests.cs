/*
 * Checks ViewGraphics in its three modes, and the PDF.Document it writes to, by drawing through it
 * and reading the result back. In Pdf mode a helper wraps a small GDI+ Graphics and one 300 by 400
 * pt page in a ViewGraphics and runs the drawing callback. It then saves the document to bytes,
 * and PdfPig parses them. Positions are therefore checked in points with y flipped, one device
 * unit at 96 dpi being 0.75 pt. Graphics mode paints onto a real bitmap whose pixels are sampled,
 * and Calc mode only gathers the bounds of what is drawn. Further cases cover encryption,
 * variation selectors, clip combining, image encoding, font fallback and wrapping.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JalvoRia.ExcelCreatorShared;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
	public class PdfGraphicsTests
	{
		/// <summary>
		/// A 20 by 10 picture: green left half, transparent right half.
		/// </summary>
		internal static byte[] Png()
		{
			// A new Bitmap starts fully transparent, so only the filled left 10 pixels are opaque,
			// and the PNG keeps that alpha.
			using (Bitmap bitmap = new Bitmap(20, 10))
			using (MemoryStream stream = new MemoryStream())
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.FillRectangle(Brushes.Lime, 0, 0, 10, 10);
				}
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// A red box, a blue line, the picture, then text and a green box under a translation and
		/// a clip of (100, 120)-(300, 180).
		/// </summary>
		private static void DrawSample(ViewGraphics vg)
		{
			vg.FillRectangle(new SolidBrush(Color.Red), new Rectangle(10, 10, 100, 50));
			vg.DrawLine(new Pen(Color.Blue, 4), 10, 100, 200, 100);
			vg.DrawImage(Png(), Type.Png, new Rectangle(10, 200, 40, 20));
			// The clip is set before the translation, so it stays at device (100,120)-(300,180)
			// while the later shapes are shifted.
			vg.SetClip(new Rectangle(100, 120, 200, 60));
			vg.TranslateTransform(100, 120);
			// Shifted by (100,120) this covers device 50..150 by 70..170, of which only 100..150
			// by 120..170 lies inside the clip.
			vg.FillRectangle(new SolidBrush(Color.Lime), -50, -50, 100, 100);
			StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
			// Under the translation the text rectangle becomes device 150..300 by 120..180, and
			// the text is centred both ways in it.
			vg.DrawString("Hello PDF", new Font("DejaVu Sans", 12), Brushes.Black, new RectangleF(50, 0, 150, 60), format);
			// new Region() is infinite, so replacing with it lifts the clip.
			vg.ResetClip(new Region(), CombineMode.Replace);
		}

		/// <summary>
		/// A document with one page of 300 by 400 pt at 96 dpi drawn by draw through ViewGraphics.
		/// </summary>
		private static byte[] Pdf(PDF.Document document, Action<ViewGraphics> draw)
		{
			// AddPage takes the size in points and the dpi that device units are scaled by; 96 dpi
			// makes one unit 0.75 pt.
			PDF.Drawing.Graphics page = document.AddPage(300, 400, 96, 96);
			// The bitmap only supplies a GDI+ Graphics; the output that is checked comes from the
			// page.
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				draw(new ViewGraphics(g, page, document, GraphicsMode.Pdf));
			}
			MemoryStream stream = new MemoryStream();
			// Saving follows the callback, because the page is filled only inside it.
			document.Save(stream);
			return stream.ToArray();
		}

		private static void AssertBox(double[] expected, params double[] actual)
		{
			// Rounding to two decimals absorbs float noise from the 0.75 scale, so 7.4999 compares
			// equal to 7.5.
			Assert.Equal(expected, actual.Select(v => Math.Round(v, 2)));
		}

		[Fact]
		public void PdfModeDrawsShapesTextAndImageOntoPage()
		{
			byte[] bytes = Pdf(new PDF.Document(), DrawSample);
			using (PdfDocument pdf = PdfDocument.Open(bytes, new ParsingOptions { ClipPaths = true }))
			{
				UglyToad.PdfPig.Content.Page read = pdf.GetPage(1);
				// The page size is the 300 by 400 pt passed to AddPage, compared to one decimal.
				Assert.Equal(300, read.Width, 1);
				Assert.Equal(400, read.Height, 1);
				Assert.Contains("Hello PDF", read.Text);
				// Device units are 0.75 pt; PDF y grows upwards. The text is centred in 150..300.
				var letters = read.Letters.Where(l => l.Value != " ").ToList();
				// The midpoint of the glyph extents must be device x 225, the middle of 150..300,
				// which is 168.75 pt.
				Assert.Equal(225 * 0.75, (letters.Min(l => l.BoundingBox.Left) + letters.Max(l => l.BoundingBox.Right)) / 2, 0);
				// The baseline must fall inside the clip's y range of 120..180 device, which is
				// 265..310 pt after flipping.
				Assert.InRange(letters[0].StartBaseLine.Y, 400 - 180 * 0.75, 400 - 120 * 0.75);
				var image = read.GetImages().Single();
				// Image rectangle (10,200,40,20) maps to left 7.5, bottom 400 − 220×0.75 = 235,
				// and a size of 30 by 15.
				AssertBox(new[] { 7.5, 235, 30, 15 }, image.BoundingBox.Left, image.BoundingBox.Bottom, image.BoundingBox.Width, image.BoundingBox.Height);
				// The red box is picked as the only filled path with a full red component; its top
				// is 400 − 10×0.75.
				var red = read.Paths.Single(p => p.IsFilled && p.FillColor.ToRGBValues().Item1 == 1).GetBoundingRectangle().Value;
				AssertBox(new[] { 7.5, 400 - 7.5, 75, 37.5 }, red.Left, red.Top, red.Width, red.Height);
				// The green box (50..150, 70..170) is cut to the clip.
				var green = read.Paths.Single(p => p.IsFilled && p.FillColor.ToRGBValues().Item2 == 1 && p.FillColor.ToRGBValues().Item1 == 0).GetBoundingRectangle().Value;
				// Green is told from red by a red component of 0; device 100..150 by 120..170
				// gives left 75, top 400 − 120×0.75 = 310 and a 37.5 pt square.
				AssertBox(new[] { 75, 400 - 90, 37.5, 37.5 }, green.Left, green.Top, green.Width, green.Height);
			}
		}

		[Fact]
		public void GraphicsModeDrawsTheSameOntoBitmap()
		{
			// Graphics mode draws in device pixels directly, without the PDF scale or flip.
			using (Bitmap bitmap = new Bitmap(400, 300))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					DrawSample(new ViewGraphics(g, GraphicsMode.Graphics));
				}
				// (50,30) lies inside the red box 10..110 by 10..60.
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(50, 30).ToArgb());
				// The 4 pixel blue line runs along y = 100.
				Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(100, 100).ToArgb());
				// The 20 by 10 picture is stretched to 40 by 20 at x 10. Its opaque half therefore
				// covers x 10..30, and its transparent half leaves 30..50 white.
				Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(15, 210).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(45, 210).ToArgb());
				// (120,140) is where the shifted green box and the clip overlap. (80,90) lies
				// inside the box but left of the clip, and (120,110) lies above the clip.
				Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(120, 140).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(80, 90).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(120, 110).ToArgb());
				bool text = false;
				// Any pixel whose red is below 100 inside the text rectangle counts as ink.
				for (int x = 160; x < 300; x++)
				{
					for (int y = 120; y < 180; y++)
					{
						text |= bitmap.GetPixel(x, y).R < 100;
					}
				}
				Assert.True(text);
			}
		}

		[Fact]
		public void CalcModeRecordsTransformedAndClippedBounds()
		{
			// Calc mode paints nothing; Bounds collects the device-space union of each shape after
			// the transform and the clip.
			using (Bitmap bitmap = new Bitmap(200, 200))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// A line without height is kept; the shape after it is added to it.
				ViewGraphics line = new ViewGraphics(g, GraphicsMode.Calc);
				line.DrawLine(Pens.Black, 0, 5, 30, 5);
				line.FillRectangle(Brushes.Black, 20, 10, 20, 10);
				// Line (0,5)-(30,5) gives a zero-height rectangle, and the box 20..40 by 10..20
				// widens it to 0..40 by 5..20.
				Assert.Equal(new RectangleF(0, 5, 40, 15), line.Bounds);
				// Far-aligned text ends at the right edge of its rectangle.
				ViewGraphics text = new ViewGraphics(g, GraphicsMode.Calc);
				using (Font font = new Font(FontFamily.GenericSansSerif, 10))
				using (StringFormat far = new StringFormat { Alignment = StringAlignment.Far })
				{
					text.DrawString("right", font, Brushes.Black, new RectangleF(0, 0, 100, 30), far);
				}
				// Right is checked to three decimals, while the width is only ranged because it
				// comes from font measurement.
				Assert.Equal(100, text.Bounds.Right, 3);
				Assert.InRange(text.Bounds.Width, 10, 60);
				ViewGraphics vg = new ViewGraphics(g, GraphicsMode.Calc);
				vg.SetClip(new Rectangle(0, 0, 100, 100));
				// The clip is set before the translation, so it stays at device 0..100 in both
				// directions.
				vg.TranslateTransform(10, 20);
				// (10..50, 20..40) lies inside the clip; the second shape is cut at 100.
				vg.FillRectangle(Brushes.Black, 0, 0, 40, 20);
				vg.DrawLine(Pens.Black, 60, 60, 150, 70);
				// Shifted by (10,20), the line spans device 70..160 by 80..90 and is cut to
				// 70..100. Together with the box, the union is 10..100 by 20..90.
				Assert.Equal(new RectangleF(10, 20, 90, 70), vg.Bounds);
				// Wholly outside the clip: nothing is added.
				vg.FillRectangle(Brushes.Black, 150, 150, 10, 10);
				Assert.Equal(new RectangleF(10, 20, 90, 70), vg.Bounds);
			}
		}

		[Fact]
		public void EncryptedPdfNeedsPasswordAndCarriesMetadataAndPermissions()
		{
			// Every encryption type is tried twice, once with no rights and once with print plus
			// copy.
			foreach (PdfEncryptionType type in Enum.GetValues(typeof(PdfEncryptionType)))
			{
				foreach (PdfPermit permit in new[] { PdfPermit.None, PdfPermit.Print | PdfPermit.Copy })
				{
					PDF.Document document = new PDF.Document { Title = "T", Author = "A", Subject = "S", Creator = "C", Producer = "P", UserPassword = "user", OwnerPassword = "owner", EncryptionType = type, Permit = permit };
					byte[] bytes = Pdf(document, vg => vg.DrawString("secret", new Font("DejaVu Sans", 10), Brushes.Black, 0, 0));
					// Without a password PdfPig refuses to read the page.
					Assert.ThrowsAny<PdfDocumentEncryptedException>(() => PdfDocument.Open(bytes).GetPage(1));
					using (PdfDocument pdf = PdfDocument.Open(bytes, new ParsingOptions { Password = "user" }))
					{
						Assert.Equal("secret", pdf.GetPage(1).Text);
						var info = pdf.Information;
						Assert.Equal(new[] { "T", "A", "S", "C" }, new[] { info.Title, info.Author, info.Subject, info.Creator });
						// The Producer is rewritten to start with PDFsharp, and the given value is
						// kept as a suffix.
						Assert.StartsWith("PDFsharp", info.Producer);
						Assert.EndsWith("(Original: P)", info.Producer);
					}
					// The /P entry: bit 3 print, bit 5 copy; no permission bit for 0 but bit 10, which
					// PDFsharp always sets (PDF 2.0 keeps it set).
					int p = int.Parse(Regex.Match(System.Text.Encoding.ASCII.GetString(bytes), @"/P (-?\d+)").Groups[1].Value);
					// 0xD3C keeps bits 3 to 6, 9, 11 and 12 and drops bit 10. None must therefore
					// clear all of them, and Print|Copy must set exactly 4 | 16.
					Assert.Equal(permit == PdfPermit.None ? 0 : 4 | 16, p & 0xD3C);
				}
			}
		}

		[Fact]
		public void MeasureCharacterRangesIgnoresVariationSelectors()
		{
			// The input is a; then U+845B with selector U+E0100; then U+908A with U+FE00; then
			// U+FE01, which has no base left to attach to.
			UVSString uvs = new UVSString("a\u845B\U000E0100\u908A\uFE00\uFE01");
			uint[] codes = uvs.ToArray();
			// A selector is folded into bit 21 and up of its base's code: U+E0100 as 17 and U+FE00
			// as 1. Code points fit in 21 bits, so nothing overlaps, and the stray U+FE01 stays a
			// code of its own.
			Assert.Equal(new uint[] { 'a', 0x845B | (17u << 21), 0x908A | (1u << 21), 0xFE01 }, codes);
			// GetCodeWithUVS splits a packed code back into its base and its selector, giving 0
			// when there is no selector.
			Assert.Equal(new uint[] { 0x845B, 0xE0100 }, UVSString.GetCodeWithUVS(codes[1]));
			Assert.Equal(new uint[] { 'a', 0 }, UVSString.GetCodeWithUVS(codes[0]));
			Assert.Equal("\u845B\U000E0100", UVSString.ConvertFromUtf32(codes[1]));
			Assert.True(uvs.IsContainedUVS());
			// A surrogate pair outside the selector ranges and a lone high surrogate give no
			// selector.
			Assert.False(new UVSString("\U00020B9F\uD800x").IsContainedUVS());
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				ViewGraphics vg = new ViewGraphics(g, GraphicsMode.Graphics);
				Font font = new Font("IPAGothic", 12);
				// The measured ranges must match those of the string without selectors, so
				// selectors add no width.
				Assert.Equal(vg.MeasureCharacterRanges("\u845B\u57CE", font), vg.MeasureCharacterRanges("\u845B\U000E0100\u57CE\uFE00", font));
			}
		}
	
		[Fact]
		public void ClipCombinesInDeviceUnitsByEveryMode()
		{
			// Row i, at device y i×60, combines the clip 0..100 with 50..150 by modes[i].
			CombineMode[] modes = { CombineMode.Intersect, CombineMode.Union, CombineMode.Exclude, CombineMode.Complement };
			byte[] bytes = Pdf(new PDF.Document(), vg =>
			{
				for (int i = 0; i < modes.Length; i++)
				{
					// The rectangle sets the base clip, and the region is then combined with it by
					// the row's mode.
					vg.SetClip(new Rectangle(0, i * 60, 100, 50));
					vg.SetClip(new Region(new Rectangle(50, i * 60, 100, 50)), modes[i]);
					// The fill spans the whole row, so only the clip shapes what remains.
					vg.FillRectangle(Brushes.Lime, 0, i * 60, 300, 50);
					// Resetting to an infinite region keeps one row's clip off the next row.
					vg.ResetClip(new Region(), CombineMode.Replace);
				}
				// A clip set under a transform is kept in device units when the transform changes.
				vg.ScaleTransform(2, 2);
				vg.SetClip(new Rectangle(0, 150, 25, 25));
				vg.ScaleTransform(0.5f, 0.5f);
				// The clip set at scale 2 is device 0..50 by 300..350; the fill, drawn back at
				// scale 1, is cut to 0..50.
				vg.FillRectangle(Brushes.Lime, 0, 300, 300, 50);
			});
			using (PdfDocument pdf = PdfDocument.Open(bytes, new ParsingOptions { ClipPaths = true }))
			{
				// PDF y grows upwards, so sorting by descending top lists the rows in loop order;
				// the device ranges below appear ×0.75.
				var boxes = pdf.GetPage(1).Paths.Select(p => p.GetBoundingRectangle().Value).OrderByDescending(b => b.Top).ToList();
				// Device x ranges: 50..100, 0..150, 0..50, 100..150, 0..50.
				AssertBox(new[] { 37.5, 75, 0, 112.5, 0, 37.5, 75, 112.5, 0, 37.5 }, boxes.SelectMany(b => new[] { b.Left, b.Right }).ToArray());
			}
		}

		[Fact]
		public void PicturesAndPatternsAreStoredAsAsked()
		{
			foreach (bool jpeg in new[] { false, true })
			{
				foreach (bool opaque in new[] { false, true })
				{
					PDF.Document document = new PDF.Document();
					byte[] bytes = Pdf(document, vg =>
					{
						// ImageType chooses between JPEG (DCTDecode) and a Flate-compressed
						// bitmap.
						vg.ImageType = jpeg ? PDF.Objects.ImageObject.ImageType.Jpeg : PDF.Objects.ImageObject.ImageType.Bitmap;
						// DisableTransparent is set on the document's Resources, not on the view.
						document.Resources.DisableTransparent = opaque;
						// Drawn at a Point, the picture keeps its 20 by 10 size, which is 15 by
						// 7.5 pt at left 7.5.
						vg.DrawImage(Png(), Type.Png, new Point(10, 10));
					});
					using (PdfDocument pdf = PdfDocument.Open(bytes))
					{
						var image = pdf.GetPage(1).GetImages().Single();
						Assert.Equal(jpeg ? "/DCTDecode" : "/FlateDecode", image.ImageDictionary.Data["Filter"].ToString());
						// A soft mask carries the alpha only for a Flate bitmap that keeps
						// transparency.
						Assert.Equal(!jpeg && !opaque, image.ImageDictionary.Data.ContainsKey("SMask"));
						AssertBox(new[] { 7.5, 15, 7.5 }, image.BoundingBox.Left, image.BoundingBox.Width, image.BoundingBox.Height);
					}
				}
			}
			// A brush other than a solid one is painted as a picture of the shape's bounds.
			byte[] pattern = Pdf(new PDF.Document(), vg => vg.FillRectangle(new HatchBrush(HatchStyle.Cross, Color.Blue, Color.Yellow), new Rectangle(20, 40, 40, 30)));
			using (PdfDocument pdf = PdfDocument.Open(pattern))
			{
				var image = pdf.GetPage(1).GetImages().Single();
				// The samples equal the device size of the rectangle, 40 by 30. The image lands at
				// left 15, top 400 − 40×0.75 = 370, with a size of 30 by 22.5.
				Assert.Equal(new[] { 40, 30 }, new[] { image.WidthInSamples, image.HeightInSamples });
				AssertBox(new[] { 15, 400 - 30, 30, 22.5 }, image.BoundingBox.Left, image.BoundingBox.Top, image.BoundingBox.Width, image.BoundingBox.Height);
			}
		}

		[Fact]
		public void FontsFallBackEmbedAndReplaceAsAsked()
		{
			// Font files are read from fixed system paths, so these font packages must be
			// installed.
			string dejavu = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";
			string serif = "/usr/share/fonts/truetype/liberation/LiberationSerif-Regular.ttf";
			// EudcFiles holds groups of files; the first group names a file that does not exist,
			// and the second repeats DejaVu Sans.
			PDF.Document document = new PDF.Document { IsRegacyFontStyle = true, IsReplaceYenSign = true, EmbedFonts = new[] { "Liberation Serif" }, EudcFiles = new[] { new[] { "/no/such.ttf" }, new[] { dejavu, dejavu, dejavu } } };
			byte[] bytes = Pdf(document, vg =>
			{
				// A legacy font, a backslash, a Private Use Area character from the EUDC file.
				vg.DrawString("明\\1\uF6C5", new Font("ＭＳ Ｐ明朝", 10), Brushes.Black, 0, 0);
				vg.DrawString("abc", new Font("No Such Font", 10), Brushes.Black, 0, 20);
				vg.DrawString("日本", new Font("No Such Font", 10), Brushes.Black, 0, 40);
				vg.DrawString("serif", new Font("Liberation Serif", 10), Brushes.Black, 0, 60);
			});
			using (PdfDocument pdf = PdfDocument.Open(bytes))
			{
				var letters = pdf.GetPage(1).Letters;
				Func<string, string> fontOf = value => letters.First(l => l.Value == value).FontName;
				// The legacy font name comes out as IPAPMincho with no subset tag, and the
				// backslash is drawn as a yen sign in that font.
				Assert.Equal("IPAPMincho", fontOf("明"));
				Assert.Equal("IPAPMincho", fontOf("\u00A5"));
				// Six capitals and a plus sign mark a subset name. DejaVu serves both the EUDC
				// character and Latin text in an unknown font, while IPAPGothic takes the
				// Japanese.
				Assert.Matches(@"^[A-Z]{6}\+DejaVu Sans$", fontOf("\uF6C5"));
				Assert.Matches(@"^[A-Z]{6}\+DejaVu Sans$", fontOf("a"));
				Assert.Matches(@"^[A-Z]{6}\+IPAPGothic$", fontOf("日"));
				Assert.Matches(@"^[A-Z]{6}\+Liberation Serif$", fontOf("s"));
			}
			// Liberation Serif and the legacy font are embedded whole; DejaVu Sans as a subset.
			string text = System.Text.Encoding.ASCII.GetString(bytes);
			// /Length1 is the unpacked size of the font program, so a value equal to the file size
			// means the whole file was embedded.
			Assert.Contains("/Length1 " + new FileInfo(serif).Length + "/", text);
			Assert.Contains("/Length1 " + new FileInfo("/usr/share/fonts/opentype/ipafont-mincho/ipamp.ttf").Length + "/", text);
			Assert.DoesNotContain("/Length1 " + new FileInfo(dejavu).Length + "/", text);
		}

		[Fact]
		public void TextWrapsAndAlignsInsideItsRectangle()
		{
			StringFormat format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Far };
			byte[] bytes = Pdf(new PDF.Document(), vg =>
			{
				// The Latin text wraps at spaces within 80 px and is pushed to the right and
				// bottom of device 20..100 by 20..220.
				vg.DrawString("one two three four five", new Font("DejaVu Sans", 10), Brushes.Black, new RectangleF(20, 20, 80, 200), format);
				// The Japanese text has no spaces, so it must break between characters to fit
				// within 40 px.
				vg.DrawString("日本語の文章を折り返す", new Font("IPAGothic", 10), Brushes.Black, new RectangleF(200, 20, 40, 200));
			});
			using (PdfDocument pdf = PdfDocument.Open(bytes))
			{
				var letters = pdf.GetPage(1).Letters.Where(l => l.Value != " ").ToList();
				// Letters are grouped into lines by their rounded baseline y.
				var latin = letters.Where(l => l.Value[0] < 128).GroupBy(l => Math.Round(l.StartBaseLine.Y)).ToList();
				Assert.True(latin.Count >= 3);
				// Right-aligned at 100 and bottom-aligned at 220 (PDF 75 and 235).
				Assert.All(latin, line => Assert.InRange(line.Max(l => l.EndBaseLine.X), 72, 75.01));
				// In PDF the lowest line has the smallest y, and it must sit just above the bottom
				// edge at 235 pt.
				Assert.InRange(latin.Min(l => l.Key), 235, 240);
				var japanese = letters.Where(l => l.Value[0] >= 128).ToList();
				Assert.True(japanese.Select(l => Math.Round(l.StartBaseLine.Y)).Distinct().Count() >= 3);
				// Device 200..240 is 150..180 pt.
				Assert.All(japanese, l => Assert.InRange(l.EndBaseLine.X, 150, 180.01));
				// Character order must survive the wrapping.
				Assert.Equal("日本語の文章を折り返す", string.Concat(japanese.Select(l => l.Value)));
			}
		}
	}
}
