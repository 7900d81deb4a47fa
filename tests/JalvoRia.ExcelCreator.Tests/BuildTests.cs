using System.Drawing;
using System.Drawing.Drawing2D;
using JalvoRia.ExcelCreator;
using Xunit;

namespace JalvoRia.ExcelCreator.Tests
{
	public class BuildTests
	{
		[Fact]
		public void CalcModeRecordsTransformedAndClippedBounds()
		{
			using (Bitmap bitmap = new Bitmap(200, 200))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				// A line without height is kept; the shape after it is added to it.
				ViewGraphics line = new ViewGraphics(g, GraphicsMode.Calc);
				line.DrawLine(Pens.Black, 0, 5, 30, 5);
				line.FillRectangle(Brushes.Black, 20, 10, 20, 10);
				Assert.Equal(new RectangleF(0, 5, 40, 15), line.Bounds);
				// Far-aligned text ends at the right edge of its rectangle.
				ViewGraphics text = new ViewGraphics(g, GraphicsMode.Calc);
				using (Font font = new Font(FontFamily.GenericSansSerif, 10))
				using (StringFormat far = new StringFormat { Alignment = StringAlignment.Far })
				{
					text.DrawString("right", font, Brushes.Black, new RectangleF(0, 0, 100, 30), far);
				}
				Assert.Equal(100, text.Bounds.Right, 3);
				Assert.InRange(text.Bounds.Width, 10, 60);
				ViewGraphics vg = new ViewGraphics(g, GraphicsMode.Calc);
				vg.SetClip(new Rectangle(0, 0, 100, 100));
				vg.TranslateTransform(10, 20);
				// (10..50, 20..40) lies inside the clip; the second shape is cut at 100.
				vg.FillRectangle(Brushes.Black, 0, 0, 40, 20);
				vg.DrawLine(Pens.Black, 60, 60, 150, 70);
				Assert.Equal(new RectangleF(10, 20, 90, 70), vg.Bounds);
				// Wholly outside the clip: nothing is added.
				vg.FillRectangle(Brushes.Black, 150, 150, 10, 10);
				Assert.Equal(new RectangleF(10, 20, 90, 70), vg.Bounds);
			}
		}

		[Fact]
		public void ScriptStringAddsSlashAndPrintScriptOnlyWhenAsked()
		{
			HtmlCreator creator = new HtmlCreator();
			string plain = creator.GetScriptString("js", false);
			Assert.Contains("src=\"js/tablecreator.js\"", plain);
			Assert.DoesNotContain("print();", plain);
			string print = creator.GetScriptString("js/", true);
			Assert.Contains("src=\"js/formula.js\"", print);
			Assert.DoesNotContain("js//", print);
			Assert.Contains("print();", print);
		}
	}
}
