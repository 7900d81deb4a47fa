using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using JalvoRia.ExcelCreatorShared;
using UglyToad.PdfPig;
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

		[Fact]
		public void PdfModeDrawsShapesTextAndImageOntoPage()
		{
			PDF.Document document = new PDF.Document();
			PDF.Drawing.Graphics page = document.AddPage(300, 400, 96, 96);
			MemoryStream stream = new MemoryStream();
			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				DrawSample(new ViewGraphics(g, page, document, GraphicsMode.Pdf));
			}
			document.Save(stream);
			using (PdfDocument pdf = PdfDocument.Open(stream.ToArray(), new ParsingOptions { ClipPaths = true }))
			{
				UglyToad.PdfPig.Content.Page read = pdf.GetPage(1);
				Assert.Equal(300, read.Width, 1);
				Assert.Equal(400, read.Height, 1);
				Assert.Contains("Hello PDF", read.Text);
				// Device units are 0.75 pt; PDF y grows upwards. The text is centred in 150..300.
				var letters = read.Letters.Where(l => l.Value != " ").ToList();
				double left = letters.Min(l => l.BoundingBox.Left), right = letters.Max(l => l.BoundingBox.Right);
				Assert.Equal(225 * 0.75, (left + right) / 2, 0);
				Assert.InRange(letters[0].StartBaseLine.Y, 400 - 180 * 0.75, 400 - 120 * 0.75);
				var image = read.GetImages().Single();
				Assert.Equal(7.5, image.BoundingBox.Left, 1);
				Assert.Equal(400 - 150 - 15, image.BoundingBox.Bottom, 1);
				Assert.Equal(30, image.BoundingBox.Width, 1);
				// The green box (50..150, 70..170) is cut to the clip.
				var green = read.Paths.Single(p => p.IsFilled && p.FillColor.ToRGBValues().Item2 == 1 && p.FillColor.ToRGBValues().Item1 == 0).GetBoundingRectangle().Value;
				Assert.Equal(100 * 0.75, green.Left, 1);
				Assert.Equal(400 - 120 * 0.75, green.Top, 1);
			}
		}
	}
}
