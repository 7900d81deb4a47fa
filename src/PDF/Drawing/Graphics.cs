using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using JalvoRia.ExcelCreator;
using JalvoRia.PDF.Fonts;
using JalvoRia.PDF.Objects;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// Draws on a PDF page in device units at the dpi it was made with. The transform and the
	/// clip are kept as System.Drawing objects, the clip as a Region in device units.
	/// </summary>
	public class Graphics
	{
		/// <summary>the Japanese fonts the legacy font option embeds whole</summary>
		private static readonly string[] RegacyFonts = { "MS Pゴシック", "MS P明朝", "MSゴシック", "MS 明朝", "HG正楷書体-PRO", "HGゴシックM", "HGMaruGothicMPRO", "HGP創英角ﾎﾟｯﾌﾟ体", "ＭＳ ゴシック", "ＭＳ 明朝", "ＭＳ Ｐゴシック", "ＭＳ Ｐ明朝", "メイリオ", "ﾒｲﾘｵ", "Meiryou" };

		/// <summary>the fonts whose Private Use Area glyphs come from the EUDC files, in their order</summary>
		private static readonly string[] EudcFonts = { "ＭＳ Ｐ明朝", "ＭＳ Ｐゴシック", "ＭＳ ゴシック" };

		private readonly Document document;
		private readonly XGraphics gfx;
		private readonly float dpiY;
		private System.Drawing.Drawing2D.Matrix transform = new System.Drawing.Drawing2D.Matrix();
		private Region clip;
		private XGraphicsState clipState;

		internal Graphics(Document document, XGraphics gfx, float dpiX, float dpiY)
		{
			this.document = document;
			this.gfx = gfx;
			this.dpiY = dpiY;
			gfx.ScaleTransform(72 / dpiX, 72 / dpiY);
		}

		public Matrix Transform
		{
			get { return new Matrix(this.transform.Clone()); }
			set { this.transform = value.TransformMatrix.Clone(); }
		}

		public void FillRectangle(Brush brush, RectangleF rect)
		{
			this.FillRectangle(brush, rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void FillRectangle(Brush brush, float x, float y, float width, float height)
		{
			this.FillPolygon(brush, new PointF[] { new PointF(x, y), new PointF(x + width, y), new PointF(x + width, y + height), new PointF(x, y + height) });
		}

		public void FillPolygon(Brush brush, Point[] points)
		{
			this.FillPolygon(brush, points, FillMode.Alternate);
		}

		public void FillPolygon(Brush brush, PointF[] points)
		{
			this.FillPolygon(brush, points, FillMode.Alternate);
		}

		public void FillPolygon(Brush brush, Point[] points, FillMode fillMode)
		{
			this.FillPolygon(brush, points.Select(p => (PointF)p).ToArray(), fillMode);
		}

		/// <summary>
		/// A solid brush fills the polygon; any other brush (pattern, texture, gradient) is painted
		/// by GDI+ onto a bitmap of the polygon's bounds, transparent outside it, which is drawn.
		/// </summary>
		public void FillPolygon(Brush brush, PointF[] points, FillMode fillMode)
		{
			SolidBrush solid = brush as SolidBrush;
			if (solid != null)
			{
				XBrush fill = new XSolidBrush(ToXColor(solid.Color));
				this.Draw(g => g.DrawPolygon(fill, points.Select(p => new XPoint(p.X, p.Y)).ToArray(), fillMode == FillMode.Winding ? XFillMode.Winding : XFillMode.Alternate));
				return;
			}
			float left = points.Min(p => p.X);
			float top = points.Min(p => p.Y);
			int width = Math.Max(1, (int)Math.Ceiling(points.Max(p => p.X) - left));
			int height = Math.Max(1, (int)Math.Ceiling(points.Max(p => p.Y) - top));
			XImage image;
			using (Bitmap bitmap = new Bitmap(width, height))
			{
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
				{
					g.TranslateTransform(-left, -top);
					g.FillPolygon(brush, points, fillMode);
				}
				image = ImageObject.Create(bitmap, ImageObject.ImageType.Bitmap, false);
			}
			this.Draw(g => g.DrawImage(image, left, top, width, height));
		}

		public void DrawLine(Pen pen, PointF pt1, PointF pt2)
		{
			this.DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
		}

		public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
		{
			XPen line = ToXPen(pen);
			this.Draw(g => g.DrawLine(line, x1, y1, x2, y2));
		}

		public void DrawRectangle(Pen pen, RectangleF rect)
		{
			this.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
		}

		public void DrawRectangle(Pen pen, float x, float y, float width, float height)
		{
			XPen line = ToXPen(pen);
			this.Draw(g => g.DrawRectangle(line, x, y, width, height));
		}

		public void DrawPolygon(Pen pen, Point[] points)
		{
			this.DrawPolygon(pen, points.Select(p => (PointF)p).ToArray());
		}

		public void DrawPolygon(Pen pen, PointF[] points)
		{
			XPen line = ToXPen(pen);
			this.Draw(g => g.DrawPolygon(line, points.Select(p => new XPoint(p.X, p.Y)).ToArray()));
		}

		public void DrawString(string s, Font font, Brush brush, PointF point)
		{
			this.DrawText(s, font, brush, new RectangleF(point, SizeF.Empty), null);
		}

		public void DrawString(string s, Font font, Brush brush, PointF point, StringFormat format)
		{
			this.DrawText(s, font, brush, new RectangleF(point, SizeF.Empty), format);
		}

		public void DrawString(string s, Font font, Brush brush, RectangleF rect)
		{
			this.DrawText(s, font, brush, rect, null);
		}

		public void DrawString(string s, Font font, Brush brush, RectangleF rect, StringFormat format)
		{
			this.DrawText(s, font, brush, rect, format);
		}

		public void DrawString(string s, Font font, Brush brush, float x, float y)
		{
			this.DrawText(s, font, brush, new RectangleF(x, y, 0, 0), null);
		}

		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format)
		{
			this.DrawText(s, font, brush, new RectangleF(x, y, 0, 0), format);
		}

		/// <summary>
		/// Draws the picture over rect, stored as Document.Resources say.
		/// </summary>
		public void DrawImage(ImageBinary image, Rectangle rect)
		{
			XImage picture = ImageObject.Create(image.ReadImage(), this.document.Resources.ImageType, this.document.Resources.DisableTransparent);
			image.CloseImage();
			this.Draw(g => g.DrawImage(picture, rect.X, rect.Y, rect.Width, rect.Height));
		}

		/// <summary>
		/// Draws the picture one device unit a pixel.
		/// </summary>
		public void DrawImage(ImageBinary image, Point point)
		{
			this.DrawImage(image, new Rectangle(point, image.ReadImage().Size));
		}

		/// <summary>
		/// The width of the text's widest line in device units.
		/// </summary>
		public float GetTextSize(string text, Font font)
		{
			string prepared = this.Prepare(text);
			XFont[] fonts = this.MakeFonts(prepared, font);
			return (float)prepared.Split('\n').Max(line => this.Measure(line.TrimEnd('\r'), fonts));
		}

		public void SetClip(GraphicsPath path)
		{
			this.SetClip(path, CombineMode.Replace);
		}

		public void SetClip(RectangleF rect)
		{
			this.SetClip(rect, CombineMode.Replace);
		}

		public void SetClip(Region region, CombineMode combineMode)
		{
			this.CombineClip(region.Clone(), combineMode);
		}

		public void SetClip(GraphicsPath path, CombineMode combineMode)
		{
			this.CombineClip(new Region(path), combineMode);
		}

		public void SetClip(RectangleF rect, CombineMode combineMode)
		{
			this.CombineClip(new Region(rect), combineMode);
		}

		public void ResetClip()
		{
			this.clip = null;
			this.ApplyClip();
		}

		public void MultiplyTransform(System.Drawing.Drawing2D.Matrix matrix)
		{
			this.transform.Multiply(matrix);
		}

		public void MultiplyTransform(System.Drawing.Drawing2D.Matrix matrix, MatrixOrder order)
		{
			this.transform.Multiply(matrix, order);
		}

		public void RotateTransform(float angle)
		{
			this.transform.Rotate(angle);
		}

		public void RotateTransform(float angle, MatrixOrder order)
		{
			this.transform.Rotate(angle, order);
		}

		public void ScaleTransform(float sx, float sy)
		{
			this.transform.Scale(sx, sy);
		}

		public void ScaleTransform(float sx, float sy, MatrixOrder order)
		{
			this.transform.Scale(sx, sy, order);
		}

		public void TranslateTransform(float dx, float dy)
		{
			this.transform.Translate(dx, dy);
		}

		public void TranslateTransform(float dx, float dy, MatrixOrder order)
		{
			this.transform.Translate(dx, dy, order);
		}

		/// <summary>
		/// Ends drawing; the page's content is written.
		/// </summary>
		internal void Close()
		{
			this.ResetClip();
			this.gfx.Dispose();
		}

		/// <summary>
		/// Runs draw in the current transform, inside a saved state.
		/// </summary>
		private void Draw(Action<XGraphics> draw)
		{
			XGraphicsState state = this.gfx.Save();
			float[] e = this.transform.Elements;
			this.gfx.MultiplyTransform(new XMatrix(e[0], e[1], e[2], e[3], e[4], e[5]), XMatrixOrder.Prepend);
			draw(this.gfx);
			this.gfx.Restore(state);
		}

		/// <summary>
		/// Maps region from world to device units, combines it with the clip (none meaning
		/// infinite) and clips the page to the result.
		/// </summary>
		private void CombineClip(Region region, CombineMode combineMode)
		{
			region.Transform(this.transform);
			if (combineMode == CombineMode.Replace || (this.clip == null && combineMode == CombineMode.Intersect))
			{
				this.clip = region;
			}
			else
			{
				if (this.clip == null)
				{
					this.clip = new Region();
				}
				switch (combineMode)
				{
					case CombineMode.Intersect:
						this.clip.Intersect(region);
						break;
					case CombineMode.Union:
						this.clip.Union(region);
						break;
					case CombineMode.Xor:
						this.clip.Xor(region);
						break;
					case CombineMode.Exclude:
						this.clip.Exclude(region);
						break;
					case CombineMode.Complement:
						this.clip.Complement(region);
						break;
				}
			}
			this.ApplyClip();
		}

		/// <summary>
		/// Puts back the state before the last clip and clips to the region's rectangles.
		/// </summary>
		private void ApplyClip()
		{
			if (this.clipState != null)
			{
				this.gfx.Restore(this.clipState);
				this.clipState = null;
			}
			if (this.clip == null)
			{
				return;
			}
			this.clipState = this.gfx.Save();
			XGraphicsPath path = new XGraphicsPath();
			path.AddRectangle(0, 0, 0, 0);
			foreach (RectangleF rect in this.clip.GetRegionScans(new System.Drawing.Drawing2D.Matrix()))
			{
				path.AddRectangle(rect.X, rect.Y, rect.Width, rect.Height);
			}
			this.gfx.IntersectClip(path);
		}

		/// <summary>
		/// Draws the lines of s (wrapped at the rectangle's width unless NoWrap) aligned in rect as
		/// GDI+ does; a rectangle of no width or height aligns around its corner, unclipped.
		/// </summary>
		private void DrawText(string s, Font font, Brush brush, RectangleF rect, StringFormat format)
		{
			if (string.IsNullOrEmpty(s))
			{
				return;
			}
			StringFormatFlags flags = format != null ? format.FormatFlags : 0;
			string text = this.Prepare(s);
			XFont[] fonts = this.MakeFonts(text, font);
			List<string> lines = new List<string>();
			foreach (string line in text.Split('\n'))
			{
				lines.AddRange(rect.Width > 0 && (flags & StringFormatFlags.NoWrap) == 0 ? this.Wrap(line.TrimEnd('\r'), fonts, rect.Width) : new string[] { line.TrimEnd('\r') });
			}
			double lineHeight = fonts[0].GetHeight();
			double top = rect.Y + Offset(format != null ? format.LineAlignment : StringAlignment.Near, rect.Height - lines.Count * lineHeight);
			SolidBrush solid = brush as SolidBrush;
			HatchBrush hatch = brush as HatchBrush;
			XBrush color = new XSolidBrush(ToXColor(solid != null ? solid.Color : hatch != null ? hatch.ForegroundColor : Color.Black));
			this.Draw(g =>
			{
				if (rect.Width > 0 && rect.Height > 0 && (flags & StringFormatFlags.NoClip) == 0)
				{
					g.IntersectClip(new XRect(rect.X, rect.Y, rect.Width, rect.Height));
				}
				for (int i = 0; i < lines.Count; i++)
				{
					double x = rect.X + Offset(format != null ? format.Alignment : StringAlignment.Near, rect.Width - this.Measure(lines[i], fonts));
					foreach (KeyValuePair<string, XFont> run in Runs(lines[i], fonts).Where(r => r.Key.Length > 0))
					{
						g.DrawString(run.Key, run.Value, color, x, top + i * lineHeight, XStringFormats.TopLeft);
						x += g.MeasureString(run.Key, run.Value).Width;
					}
				}
			});
		}

		/// <summary>
		/// The line broken into pieces no wider than width, after a space where one fits.
		/// </summary>
		private IEnumerable<string> Wrap(string line, XFont[] fonts, float width)
		{
			while (line.Length > 1 && this.Measure(line, fonts) > width)
			{
				int fit = 1;
				while (fit < line.Length && this.Measure(line.Substring(0, fit + 1), fonts) <= width)
				{
					fit++;
				}
				if (char.IsHighSurrogate(line[fit - 1]) && fit < line.Length)
				{
					fit++;
				}
				int space = line.LastIndexOf(' ', Math.Min(fit, line.Length - 1));
				yield return line.Substring(0, space > 0 ? space : fit);
				line = space > 0 ? line.Substring(space + 1) : line.Substring(fit);
			}
			yield return line;
		}

		private static double Offset(StringAlignment alignment, double free)
		{
			return alignment == StringAlignment.Center ? free / 2 : alignment == StringAlignment.Far ? free : 0;
		}

		/// <summary>
		/// The text as drawn: variation selectors dropped, a backslash as the yen sign if asked.
		/// </summary>
		private string Prepare(string s)
		{
			StringBuilder text = new StringBuilder();
			foreach (UInt32 code in new UVSString(s))
			{
				text.Append(UVSString.ConvertFromUtf32(UVSString.GetCodeWithUVS(code)[0]));
			}
			return this.document.IsReplaceYenSign ? text.Replace('\\', '\u00A5').ToString() : text.ToString();
		}

		private double Measure(string line, XFont[] fonts)
		{
			return Runs(line, fonts).Where(r => r.Key.Length > 0).Sum(r => this.gfx.MeasureString(r.Key, r.Value).Width);
		}

		/// <summary>
		/// The line split where the font changes: Private Use Area characters from fonts[1], the
		/// EUDC font, when there is one; the rest from fonts[0].
		/// </summary>
		private static List<KeyValuePair<string, XFont>> Runs(string line, XFont[] fonts)
		{
			List<KeyValuePair<string, XFont>> runs = new List<KeyValuePair<string, XFont>>();
			int start = 0;
			for (int i = 1; i <= line.Length; i++)
			{
				if (i == line.Length || (fonts[1] != null && IsPrivate(line[i]) != IsPrivate(line[start])))
				{
					runs.Add(new KeyValuePair<string, XFont>(line.Substring(start, i - start), fonts[1] != null && IsPrivate(line[start]) ? fonts[1] : fonts[0]));
					start = i;
				}
			}
			return runs;
		}

		/// <summary>
		/// The fonts text is drawn with: its own, and the EUDC font of the three EUDC fonts when
		/// EudcFiles gives an existing file for it (else null).
		/// </summary>
		private XFont[] MakeFonts(string text, Font font)
		{
			// Mono's Font.Name gives the substitute of a family it lacks, OriginalFontName the
			// name asked for.
			string family = font.OriginalFontName ?? font.Name;
			int index = Array.IndexOf(EudcFonts, family);
			string eudc = null;
			if (index >= 0 && this.document.EudcFiles != null)
			{
				eudc = this.document.EudcFiles.Where(f => f != null && index < f.Length && File.Exists(f[index])).Select(f => FontResolver.Instance.AddFile(f[index])).FirstOrDefault(f => f != null);
			}
			string own = eudc != null ? new string(text.Where(c => !IsPrivate(c)).ToArray()) : text;
			return new XFont[] { this.MakeFont(family, own, font), eudc != null ? this.MakeFont(eudc, "", font) : null };
		}

		private static bool IsPrivate(char c)
		{
			return c >= '\uE000' && c <= '\uF8FF';
		}

		/// <summary>
		/// The XFont of family (or of the face FontResolver.Choose finds for text) at the font's
		/// size in device units, embedded whole when EmbedFonts names it; a legacy font is also
		/// marked to be saved under its plain PostScript name.
		/// </summary>
		private XFont MakeFont(string family, string text, Font font)
		{
			string name = FontResolver.Instance.Choose(family, text);
			bool regacy = this.document.IsRegacyFontStyle && RegacyFonts.Contains(family);
			bool whole = regacy || (this.document.EmbedFonts != null && this.document.EmbedFonts.Contains(family, StringComparer.OrdinalIgnoreCase));
			if (regacy)
			{
				string[] plain = FontResolver.Instance.PlainName(name, font.Bold, font.Italic);
				this.document.PlainNames[plain[0]] = plain[1];
			}
			double size = font.Unit == GraphicsUnit.Pixel || font.Unit == GraphicsUnit.World ? font.Size : font.SizeInPoints * this.dpiY / 72;
			return new XFont(name, size, (XFontStyleEx)font.Style, new XPdfFontOptions(PdfFontEncoding.Unicode, whole ? PdfFontEmbedding.EmbedCompleteFontFile : PdfFontEmbedding.TryComputeSubset));
		}

		private static XPen ToXPen(Pen pen)
		{
			// GDI+ draws a pen of width 0 one device unit wide.
			XPen line = new XPen(ToXColor(pen.Color), pen.Width > 0 ? pen.Width : 1);
			if (pen.DashStyle == DashStyle.Custom)
			{
				line.DashPattern = pen.DashPattern.Select(d => (double)d).ToArray();
			}
			else
			{
				line.DashStyle = (XDashStyle)pen.DashStyle;
			}
			return line;
		}

		private static XColor ToXColor(Color color)
		{
			return XColor.FromArgb(color.ToArgb());
		}
	}
}
