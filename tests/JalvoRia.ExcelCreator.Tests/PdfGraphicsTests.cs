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
		private static byte[] Png()
		{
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
			vg.SetClip(new Rectangle(100, 120, 200, 60));
			vg.TranslateTransform(100, 120);
			vg.FillRectangle(new SolidBrush(Color.Lime), -50, -50, 100, 100);
			StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
			vg.DrawString("Hello PDF", new Font("DejaVu Sans", 12), Brushes.Black, new RectangleF(50, 0, 150, 60), format);
			vg.ResetClip(new Region(), CombineMode.Replace);
		}

		/// <summary>
		/// A document with one page of 300 by 400 pt at 96 dpi drawn by draw through ViewGraphics.
		/// </summary>
		private static byte[] Pdf(PDF.Document document, Action<ViewGraphics> draw)
		{
			PDF.Drawing.Graphics page = document.AddPage(300, 400, 96, 96);
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				draw(new ViewGraphics(g, page, document, GraphicsMode.Pdf));
			}
			MemoryStream stream = new MemoryStream();
			document.Save(stream);
			return stream.ToArray();
		}

		private static void AssertBox(double[] expected, params double[] actual)
		{
			Assert.Equal(expected, actual.Select(v => Math.Round(v, 2)));
		}

		[Fact]
		public void PdfModeDrawsShapesTextAndImageOntoPage()
		{
			byte[] bytes = Pdf(new PDF.Document(), DrawSample);
			using (PdfDocument pdf = PdfDocument.Open(bytes, new ParsingOptions { ClipPaths = true }))
			{
				UglyToad.PdfPig.Content.Page read = pdf.GetPage(1);
				Assert.Equal(300, read.Width, 1);
				Assert.Equal(400, read.Height, 1);
				Assert.Contains("Hello PDF", read.Text);
				// Device units are 0.75 pt; PDF y grows upwards. The text is centred in 150..300.
				var letters = read.Letters.Where(l => l.Value != " ").ToList();
				Assert.Equal(225 * 0.75, (letters.Min(l => l.BoundingBox.Left) + letters.Max(l => l.BoundingBox.Right)) / 2, 0);
				Assert.InRange(letters[0].StartBaseLine.Y, 400 - 180 * 0.75, 400 - 120 * 0.75);
				var image = read.GetImages().Single();
				AssertBox(new[] { 7.5, 235, 30, 15 }, image.BoundingBox.Left, image.BoundingBox.Bottom, image.BoundingBox.Width, image.BoundingBox.Height);
				var red = read.Paths.Single(p => p.IsFilled && p.FillColor.ToRGBValues().Item1 == 1).GetBoundingRectangle().Value;
				AssertBox(new[] { 7.5, 400 - 7.5, 75, 37.5 }, red.Left, red.Top, red.Width, red.Height);
				// The green box (50..150, 70..170) is cut to the clip.
				var green = read.Paths.Single(p => p.IsFilled && p.FillColor.ToRGBValues().Item2 == 1 && p.FillColor.ToRGBValues().Item1 == 0).GetBoundingRectangle().Value;
				AssertBox(new[] { 75, 400 - 90, 37.5, 37.5 }, green.Left, green.Top, green.Width, green.Height);
			}
		}

		[Fact]
		public void GraphicsModeDrawsTheSameOntoBitmap()
		{
			using (Bitmap bitmap = new Bitmap(400, 300))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					DrawSample(new ViewGraphics(g, GraphicsMode.Graphics));
				}
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(50, 30).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(100, 100).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(15, 210).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(45, 210).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(120, 140).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(80, 100 - 10).ToArgb());
				Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(120, 110).ToArgb());
				bool text = false;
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
		public void EncryptedPdfNeedsPasswordAndCarriesMetadataAndPermissions()
		{
			foreach (PdfEncryptionType type in Enum.GetValues(typeof(PdfEncryptionType)))
			{
				foreach (PdfPermit permit in new[] { PdfPermit.None, PdfPermit.Print | PdfPermit.Copy })
				{
					PDF.Document document = new PDF.Document { Title = "T", Author = "A", Subject = "S", Creator = "C", Producer = "P", UserPassword = "user", OwnerPassword = "owner", EncryptionType = type, Permit = permit };
					byte[] bytes = Pdf(document, vg => vg.DrawString("secret", new Font("DejaVu Sans", 10), Brushes.Black, 0, 0));
					Assert.ThrowsAny<PdfDocumentEncryptedException>(() => PdfDocument.Open(bytes).GetPage(1));
					using (PdfDocument pdf = PdfDocument.Open(bytes, new ParsingOptions { Password = "user" }))
					{
						Assert.Equal("secret", pdf.GetPage(1).Text);
						var info = pdf.Information;
						Assert.Equal(new[] { "T", "A", "S", "C" }, new[] { info.Title, info.Author, info.Subject, info.Creator });
						Assert.StartsWith("PDFsharp", info.Producer);
						Assert.EndsWith("(Original: P)", info.Producer);
					}
					// The /P entry: bit 3 print, bit 5 copy; no permission bit for 0 but bit 10, which
					// PDFsharp always sets (PDF 2.0 keeps it set).
					int p = int.Parse(Regex.Match(System.Text.Encoding.ASCII.GetString(bytes), @"/P (-?\d+)").Groups[1].Value);
					Assert.Equal(permit == PdfPermit.None ? 0 : 4 | 16, p & 0xD3C);
				}
			}
		}

		[Fact]
		public void MeasureCharacterRangesIgnoresVariationSelectors()
		{
			UVSString uvs = new UVSString("a\u845B\U000E0100\u908A\uFE00\uFE01");
			uint[] codes = uvs.ToArray();
			Assert.Equal(new uint[] { 'a', 0x845B | (17u << 21), 0x908A | (1u << 21), 0xFE01 }, codes);
			Assert.Equal(new uint[] { 0x845B, 0xE0100 }, UVSString.GetCodeWithUVS(codes[1]));
			Assert.Equal(new uint[] { 'a', 0 }, UVSString.GetCodeWithUVS(codes[0]));
			Assert.Equal("\u845B\U000E0100", UVSString.ConvertFromUtf32(codes[1]));
			Assert.True(uvs.IsContainedUVS());
			Assert.False(new UVSString("\U00020B9F\uD800x").IsContainedUVS());
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				ViewGraphics vg = new ViewGraphics(g, GraphicsMode.Graphics);
				Font font = new Font("IPAGothic", 12);
				Assert.Equal(vg.MeasureCharacterRanges("\u845B\u57CE", font), vg.MeasureCharacterRanges("\u845B\U000E0100\u57CE\uFE00", font));
			}
		}
	}
}
