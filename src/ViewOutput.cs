using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;
using JalvoRia.PDF.Objects;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Draws the pages MakeItem laid out into a PDF or into page images.
	/// </summary>
	public partial class View
	{
		public event EventHandler<PDFPageSavedEventArgs> PDFPageSaved;

		public event EventHandler<ImagePageSavedEventArgs> ImagePageSaved;

		/// <summary>pictures drawn on the pages besides the sheets' own</summary>
		public List<CanvasImage> CanvasImages { get; set; }

		public bool IsPdfSaved { get; private set; }

		/// <summary>measures text in Graphics mode; a 1x1 bitmap's graphics, so widths do not depend on the page</summary>
		private Graphics outMeasure;

		/// <summary>fonts and pattern brushes of the page being drawn, freed after it</summary>
		private Dictionary<string, Font> outFonts = new Dictionary<string, Font>();
		private Dictionary<string, Brush> outBrushes = new Dictionary<string, Brush>();
		private List<IDisposable> outTrash = new List<IDisposable>();

		private StringFormat outFormat;

		/// <summary>
		/// Writes one PDF page per laid-out page of the first sheetCount sheets. A PDFPageSaved
		/// handler that sets Stop ends the output after that page.
		/// </summary>
		public ErrorNo SavePdf(Stream stream, int sheetCount)
		{
			this.IsPdfSaved = false;
			if (stream == null || !stream.CanWrite)
			{
				return ErrorNo.NoProperPtr;
			}
			JalvoRia.PDF.Document pdf = new JalvoRia.PDF.Document();
			pdf.Title = this.document.PdfTitle;
			pdf.Author = this.document.PdfAuthor;
			pdf.Subject = this.document.PdfSubject;
			pdf.Creator = this.document.PdfApplication;
			pdf.Producer = this.document.PdfProducer;
			pdf.OwnerPassword = this.document.PdfOwnerPassword;
			pdf.UserPassword = this.document.PdfUserPassword;
			pdf.EncryptionType = this.document.PdfEncryptionType;
			pdf.Permit = this.document.PdfPermit;
			pdf.EmbedFonts = this.document.PdfEmbedFonts;
			pdf.EudcFiles = this.document.PdfEUDCFiles;
			pdf.IsReplaceYenSign = this.document.PdfIsReplaceYenSign;
			pdf.IsRegacyFontStyle = this.document.PdfIsRegacyFontStyle;

			List<PageData> list = this.pages.FindAll(p => p.sheetIndex < sheetCount);
			if (list.Count == 0)
			{
				// Nothing to print, and a PDF needs a page.
				return ErrorNo.OUTSIDE_PRINT_AREA;
			}
			using (Bitmap one = new Bitmap(1, 1))
			using (Graphics g = this.BeginOutput(one))
			{
				for (int i = 0; i < list.Count; i++)
				{
					SizeF paper = this.GetPaper(list[i]);
					JalvoRia.PDF.Drawing.Graphics pg = pdf.AddPage(paper.Width * 72, paper.Height * 72, this.dpiX, this.dpiY);
					ViewGraphics vg = new ViewGraphics(g, pg, pdf, GraphicsMode.Pdf);
					vg.ImageType = (ImageObject.ImageType)this.document.PdfImageType;
					this.DrawPage(vg, list[i], i + 1, list.Count, paper);
					PDFPageSavedEventArgs e = new PDFPageSavedEventArgs(i + 1, list.Count);
					this.PDFPageSaved?.Invoke(this, e);
					if (e.Stop)
					{
						break;
					}
				}
			}
			try
			{
				pdf.Save(stream);
			}
			catch (IOException)
			{
				return ErrorNo.NoProperPtr;
			}
			this.IsPdfSaved = true;
			return ErrorNo.Success;
		}

		/// <summary>
		/// Draws each laid-out page on a white bitmap at the dpi and hands it to ImagePageSaved;
		/// the image is disposed when the handler returns, and Stop ends the output.
		/// </summary>
		public void SaveImage(int sheetCount)
		{
			List<PageData> list = this.pages.FindAll(p => p.sheetIndex < sheetCount);
			using (Bitmap one = new Bitmap(1, 1))
			using (this.BeginOutput(one))
			{
				for (int i = 0; i < list.Count; i++)
				{
					SizeF paper = this.GetPaper(list[i]);
					Bitmap image = new Bitmap((int)Math.Round(paper.Width * this.dpiX), (int)Math.Round(paper.Height * this.dpiY));
					image.SetResolution(this.dpiX, this.dpiY);
					using (Graphics g = Graphics.FromImage(image))
					{
						g.Clear(Color.White);
						g.TextRenderingHint = TextRenderingHint.AntiAlias;
						this.DrawPage(new ViewGraphics(g, GraphicsMode.Graphics), list[i], i + 1, list.Count, paper);
					}
					ImagePageSavedEventArgs e = new ImagePageSavedEventArgs(i + 1, list.Count, image);
					this.ImagePageSaved?.Invoke(this, e);
					image.Dispose();
					if (e.Stop)
					{
						break;
					}
				}
			}
		}

		private Graphics BeginOutput(Bitmap one)
		{
			this.outMeasure = Graphics.FromImage(one);
			this.outMeasure.PageUnit = GraphicsUnit.Pixel;
			this.outMeasure.TextRenderingHint = TextRenderingHint.AntiAlias;
			this.outFormat = (StringFormat)StringFormat.GenericTypographic.Clone();
			this.outFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			return this.outMeasure;
		}

		/// <summary>
		/// The paper of the page's sheet in inches, turned for landscape.
		/// </summary>
		private SizeF GetPaper(PageData page)
		{
			ViewData vd = this.document.ViewData[page.sheetIndex];
			float w = (float)(vd.paperWidth / 25.4), h = (float)(vd.paperHeight / 25.4);
			return vd.orientation == 1 ? new SizeF(h, w) : new SizeF(w, h);
		}

		/// <summary>
		/// Draws one page in device pixels: the print titles and the page's cells inside the
		/// margins, then the header and footer.
		/// </summary>
		private void DrawPage(ViewGraphics vg, PageData page, int pageNo, int pageCount, SizeF paper)
		{
			ViewData vd = this.document.ViewData[page.sheetIndex];
			Rectangle pr = vd.pageRect[page.pageIndex];
			Point tr = this.PrintTitle(vd.printTitleRows), tc = this.PrintTitle(vd.printTitleColumns);
			bool titleRows = RepeatsTitle(tr, pr.Y), titleCols = RepeatsTitle(tc, pr.X);
			float x0 = (float)(vd.marginLeft * this.dpiX), y0 = (float)(vd.marginTop * this.dpiY);
			float tw = titleCols ? Span(vd.cellWidth, tc.X, tc.Y + 1) * this.dpiX / 96f : 0;
			float th = titleRows ? Span(vd.cellHeight, tr.X, tr.Y + 1) * this.dpiY / 96f : 0;
			if (titleRows && titleCols)
			{
				this.DrawBlock(vg, vd, -1, new Rectangle(tc.X, tr.X, tc.Y, tr.Y), x0, y0);
			}
			if (titleRows)
			{
				this.DrawBlock(vg, vd, -1, new Rectangle(pr.X, tr.X, pr.Width, tr.Y), x0 + tw, y0);
			}
			if (titleCols)
			{
				this.DrawBlock(vg, vd, -1, new Rectangle(tc.X, pr.Y, tc.Y, pr.Height), x0, y0 + th);
			}
			this.DrawBlock(vg, vd, page.sheetIndex, pr, x0 + tw, y0 + th);

			float pw = paper.Width * this.dpiX, ph = paper.Height * this.dpiY;
			vg.SetClip(new RectangleF(0, 0, pw, ph));
			float left = (float)(vd.marginLeft * this.dpiX), width = pw - left - (float)(vd.marginRight * this.dpiX);
			FontInfo def = new FontInfo { fontName = vd.defFontName, fontPoint = vd.defFontPoint };
			for (int s = 0; s < 3; s++)
			{
				RectangleF head = new RectangleF(left, (float)(vd.marginHeader * this.dpiY), width, 0);
				RectangleF foot = new RectangleF(left, ph - (float)(vd.marginFooter * this.dpiY), width, 0);
				this.DrawText(vg, vd, Format.FormatHeaderFooterString(vd.headerString, s, pageNo, pageCount, vd.sheetName), def, head, s, 0, false, true, false);
				this.DrawText(vg, vd, Format.FormatHeaderFooterString(vd.footerString, s, pageNo, pageCount, vd.sheetName), def, foot, s, 2, false, true, false);
			}
			foreach (IDisposable d in this.outTrash)
			{
				d.Dispose();
			}
			this.outTrash.Clear();
			this.outFonts.Clear();
			this.outBrushes.Clear();
		}

		/// <summary>
		/// A cell read back from the Document's stream, placed on the page.
		/// </summary>
		private class OutCell
		{
			public CellData data;
			public CellAttrInfo attr;
			public TextInfo[] runs;
			public RectangleF rect;
		}

		/// <summary>
		/// Draws the cells of range (columns X..Width, rows Y..Height) with its top-left corner at
		/// (ox, oy), clipped to it: fills, text, borders, then the pictures of sheet (none for -1:
		/// as in Excel, print titles repeat cells only).
		/// </summary>
		private void DrawBlock(ViewGraphics vg, ViewData vd, int sheet, Rectangle range, float ox, float oy)
		{
			float kx = this.dpiX / 96f, ky = this.dpiY / 96f;
			Func<Rectangle, RectangleF> place = r => RectangleF.FromLTRB(
				ox + Span(vd.cellWidth, range.X, r.X) * kx, oy + Span(vd.cellHeight, range.Y, r.Y) * ky,
				ox + Span(vd.cellWidth, range.X, r.Width + 1) * kx, oy + Span(vd.cellHeight, range.Y, r.Height + 1) * ky);
			RectangleF area = place(range);
			vg.SetClip(area);

			List<OutCell> cells = new List<OutCell>();
			foreach (CellData cd in vd.cellData)
			{
				if (cd.pos < 0 || Math.Min(cd.start.X, cd.end.X) > range.Width || Math.Max(cd.start.Width, cd.end.Width) < range.X
					|| Math.Min(cd.start.Y, cd.end.Y) > range.Height || Math.Max(cd.start.Height, cd.end.Height) < range.Y)
				{
					continue;
				}
				OutCell c = new OutCell { data = cd, rect = place(cd.start) };
				if (c.rect.Width <= 0 || c.rect.Height <= 0)
				{
					continue;
				}
				int attrIndex = 0, textFlag = 0;
				this.document.Seek(cd.pos, SeekOrigin.Begin);
				this.document.Read(ref attrIndex);
				this.document.Read(ref textFlag);
				c.attr = vd.attrInfo[attrIndex];
				if (textFlag != 0)
				{
					c.runs = new TextInfo[this.document.GetTextInfoCount()];
					for (int i = 0; i < c.runs.Length; i++)
					{
						c.runs[i] = new TextInfo();
					}
					this.document.ReadTextInfo(c.runs);
				}
				cells.Add(c);
			}

			foreach (OutCell c in cells)
			{
				Brush brush = c.attr.fls > 0 ? this.GetFill(c.attr) : null;
				if (brush != null)
				{
					vg.FillRectangle(brush, c.rect);
				}
			}
			foreach (OutCell c in cells)
			{
				if (c.runs == null)
				{
					continue;
				}
				bool wrap = c.attr.fWrap != 0;
				RectangleF clip = wrap ? c.rect : RectangleF.Union(c.rect, place(c.data.end));
				clip.Intersect(area);
				vg.SetClip(clip);
				int h = c.attr.alc == 2 || c.attr.alc == 6 || c.attr.alc == 7 || (c.attr.alc == 0 && c.data.type == 5) ? 1
					: c.attr.alc == 3 || (c.attr.alc == 0 && c.data.type >= 2 && c.data.type <= 4) ? 2 : 0;
				int v = c.attr.alcV == (int)AlignmentStyle.Top || c.attr.alcV == (int)AlignmentStyle.Justify ? 0
					: c.attr.alcV == (int)AlignmentStyle.Bottom ? 2 : 1;
				RectangleF box = RectangleF.Inflate(c.rect, -2 * kx, -1 * ky);
				this.DrawText(vg, vd, c.runs, vd.fontInfo[c.attr.ifnt], box, h, v, wrap, false, c.data.type >= 2 && c.data.type <= 4);
				vg.SetClip(area);
			}
			foreach (OutCell c in cells)
			{
				RectangleF r = c.rect;
				this.DrawBorder(vg, c.attr.dgTop, c.attr.icvTop, r.Left, r.Top, r.Right, r.Top);
				this.DrawBorder(vg, c.attr.dgBottom, c.attr.icvBottom, r.Left, r.Bottom, r.Right, r.Bottom);
				this.DrawBorder(vg, c.attr.dgLeft, c.attr.icvLeft, r.Left, r.Top, r.Left, r.Bottom);
				this.DrawBorder(vg, c.attr.dgRight, c.attr.icvRight, r.Right, r.Top, r.Right, r.Bottom);
			}

			if (sheet < 0)
			{
				return;
			}
			// Anchored pictures: .xls offsets are 1/1024 of the column and 1/256 of the row,
			// .xlsx offsets pixels at 96 dpi before the print scale.
			float scale = vd.scale / 100f;
			foreach (ShapeInfo si in vd.shapeInfo)
			{
				Rectangle a = si.rect, o = si.rectRelative;
				RectangleF p0 = place(new Rectangle(a.X, a.Y, a.X, a.Y)), p1 = place(new Rectangle(a.Width, a.Height, a.Width, a.Height));
				RectangleF dest = this.document.ExcelFileType == ExcelFileType.Excel2003
					? RectangleF.FromLTRB(p0.X + p0.Width * o.X / 1024f, p0.Y + p0.Height * o.Y / 256f, p1.X + p1.Width * o.Width / 1024f, p1.Y + p1.Height * o.Height / 256f)
					: RectangleF.FromLTRB(p0.X + o.X * scale * kx, p0.Y + o.Y * scale * ky, p1.X + o.Width * scale * kx, p1.Y + o.Height * scale * ky);
				// an anchored picture's format is read from its first bytes
				byte[] image = si.image ?? new byte[0];
				Type type = image.Length == 0 ? Type.Wmf : image[0] == 0x89 ? Type.Png : image[0] == 0xFF ? Type.Jpeg : image[0] == 'G' ? Type.Gif : image[0] == 'B' ? Type.Bmp
					: image.Length > 44 && image[41] == 'E' && image[42] == 'M' && image[43] == 'F' ? Type.Emf : Type.Wmf;
				DrawPicture(vg, area, image, type, dest);
			}
			if (this.CanvasImages != null)
			{
				foreach (CanvasImage ci in this.CanvasImages)
				{
					if (ci.sheetNo == sheet)
					{
						RectangleF p = place(new Rectangle(ci.x, ci.y, ci.x, ci.y));
						DrawPicture(vg, area, ci.imageBinary, ci.imageType, new RectangleF(p.X + ci.offsetX * scale * kx, p.Y + ci.offsetY * scale * ky, ci.width * scale * kx, ci.height * scale * ky));
					}
				}
			}
		}

		private static void DrawPicture(ViewGraphics vg, RectangleF area, byte[] image, Type type, RectangleF dest)
		{
			if (image == null || image.Length < 4 || dest.Width <= 0 || dest.Height <= 0 || !dest.IntersectsWith(area))
			{
				return;
			}
			vg.DrawImage(image, type, Rectangle.Round(dest));
		}

		/// <summary>
		/// The signed width of sizes[from..to-1] in 96-dpi pixels (negative when to is before from).
		/// </summary>
		private static float Span(int[] sizes, int from, int to)
		{
			int sum = 0;
			for (int i = Math.Min(from, to); i < Math.Max(from, to) && i < sizes.Length; i++)
			{
				sum += sizes[i];
			}
			return to < from ? -sum : sum;
		}

		/// <summary>
		/// A solid brush of icvBack for fill 1, else the GetPattern bitmap tiled at
		/// PdfPatternQuality dots per inch (96 when 0).
		/// </summary>
		private Brush GetFill(CellAttrInfo attr)
		{
			string key = attr.fls + "-" + attr.icvFore + "-" + attr.icvBack;
			Brush brush;
			if (!this.outBrushes.TryGetValue(key, out brush))
			{
				if (attr.fls == 1)
				{
					brush = new SolidBrush(this.GetColor(attr.icvBack));
				}
				else
				{
					Bitmap pattern = this.GetPattern(attr.fls, attr.icvFore, attr.icvBack);
					if (pattern == null)
					{
						return null;
					}
					TextureBrush texture = new TextureBrush(pattern, WrapMode.Tile);
					float k = this.dpiX / (float)(this.document.PdfPatternQuality > 0 ? this.document.PdfPatternQuality : 96);
					texture.ScaleTransform(k, k);
					this.outTrash.Add(pattern);
					brush = texture;
				}
				this.outTrash.Add(brush);
				this.outBrushes.Add(key, brush);
			}
			return brush;
		}

		/// <summary>
		/// One border edge of Excel style code style (BorderWidth): width in 96-dpi pixels, dash
		/// style, and two thin lines for Double.
		/// </summary>
		private void DrawBorder(ViewGraphics vg, short style, int color, float x1, float y1, float x2, float y2)
		{
			if (style <= 0)
			{
				return;
			}
			BorderWidth bw = (BorderWidth)style;
			float width = bw == BorderWidth.Thick ? 3 : bw == BorderWidth.Medium || bw == BorderWidth.MediumDashed || bw == BorderWidth.MediumDashDot
				|| bw == BorderWidth.MediumDashDotDot || bw == BorderWidth.SlantedDashDot ? 2 : 1;
			using (Pen pen = new Pen(this.GetColor(color), width * this.dpiX / 96f))
			{
				switch (bw)
				{
					case BorderWidth.Dashed:
					case BorderWidth.MediumDashed:
						pen.DashStyle = DashStyle.Dash;
						break;
					case BorderWidth.Dotted:
					case BorderWidth.Hair:
						pen.DashStyle = DashStyle.Dot;
						break;
					case BorderWidth.ThinDashDot:
					case BorderWidth.MediumDashDot:
					case BorderWidth.SlantedDashDot:
						pen.DashStyle = DashStyle.DashDot;
						break;
					case BorderWidth.ThinDashDotDot:
					case BorderWidth.MediumDashDotDot:
						pen.DashStyle = DashStyle.DashDotDot;
						break;
				}
				if (bw == BorderWidth.Double)
				{
					float dx = x1 == x2 ? this.dpiX / 96f : 0, dy = x1 == x2 ? 0 : this.dpiY / 96f;
					vg.DrawLine(pen, x1 - dx, y1 - dy, x2 - dx, y2 - dy);
					vg.DrawLine(pen, x1 + dx, y1 + dy, x2 + dx, y2 + dy);
				}
				else
				{
					vg.DrawLine(pen, x1, y1, x2, y2);
				}
			}
		}

		/// <summary>
		/// A piece of text in one font on one line; x from the line's start.
		/// </summary>
		private class OutPiece
		{
			public string text;
			public Font font;
			public Color color;
			public bool underline;
			public bool strike;
			public float x;
		}

		private class OutLine
		{
			public List<OutPiece> pieces = new List<OutPiece>();
			public float width;
			public float ascent;
			public float height;
		}

		/// <summary>
		/// Lays the runs out in lines, broken at line feeds and, when wrap is set, between words to
		/// fit box, and draws them aligned in box: h 0 left, 1 centre, 2 right; v 0 top, 1 middle,
		/// 2 bottom. A run without font name or size takes font's; palette reads the colours as
		/// palette indexes whatever the file type (header and footer); a number too wide for box
		/// shows as '#' signs.
		/// </summary>
		private void DrawText(ViewGraphics vg, ViewData vd, TextInfo[] runs, FontInfo font, RectangleF box, int h, int v, bool wrap, bool palette, bool number)
		{
			if (runs == null)
			{
				return;
			}
			List<OutLine> lines = new List<OutLine>();
			OutLine line = null;
			foreach (TextInfo run in runs)
			{
				if (run == null || string.IsNullOrEmpty(run.text))
				{
					continue;
				}
				double point = (run.fontPoint > 0 ? run.fontPoint : font.fontPoint > 0 ? font.fontPoint : vd.defFontPoint) * vd.scale / 100;
				Font face = this.GetFont(string.IsNullOrEmpty(run.fontName) ? font.fontName ?? vd.defFontName : run.fontName, (float)(point * this.dpiY / 72), run.fontStyle);
				Color color = palette ? this.document.GetPalette(run.fontColor) : this.GetColor(run.fontColor);
				string text = run.text.Replace("\r\n", "\n");
				foreach (char marker in "\x0001\x0002\x0003\x0004\x000B")
				{
					text = text.Replace(marker.ToString(), "");
				}
				int start = 0;
				for (int i = 0; i <= text.Length; i++)
				{
					bool end = i == text.Length || text[i] == '\n';
					bool cut = end || (wrap && (text[i] == ' ' || text[i] >= '\u2E80' || (i + 1 < text.Length && text[i + 1] >= '\u2E80')));
					if (!cut)
					{
						continue;
					}
					string word = text.Substring(start, i - start + (end ? 0 : 1));
					start = i + 1;
					if (line == null || (wrap && line.pieces.Count > 0 && line.width + this.Measure(vg, word.TrimEnd(), face) > box.Width))
					{
						lines.Add(line = new OutLine());
					}
					if (word.Length > 0)
					{
						line.pieces.Add(new OutPiece { text = word, font = face, color = color, underline = run.fontULine != 0, strike = (run.fontStyle & 4) != 0, x = line.width });
						line.width += this.Measure(vg, word, face);
					}
					FontFamily ff = face.FontFamily;
					line.ascent = Math.Max(line.ascent, face.Size * ff.GetCellAscent(face.Style) / ff.GetEmHeight(face.Style));
					line.height = Math.Max(line.height, face.Size * ff.GetLineSpacing(face.Style) / ff.GetEmHeight(face.Style));
					if (i < text.Length && text[i] == '\n')
					{
						lines.Add(line = new OutLine());
					}
				}
			}
			if (number && lines.Count == 1 && line.pieces.Count > 0 && line.width > box.Width)
			{
				OutPiece p = line.pieces[0];
				p.text = new string('#', Math.Max(1, (int)(box.Width / this.Measure(vg, "#", p.font))));
				line.width = this.Measure(vg, p.text, p.font);
				line.pieces = new List<OutPiece> { p };
			}
			float total = 0;
			foreach (OutLine l in lines)
			{
				total += l.height;
			}
			float y = v == 0 ? box.Top : v == 1 ? box.Top + (box.Height - total) / 2 : box.Bottom - total;
			foreach (OutLine l in lines)
			{
				float x = h == 0 ? box.Left : h == 1 ? box.Left + (box.Width - l.width) / 2 : box.Right - l.width;
				float baseline = y + l.ascent;
				foreach (OutPiece p in l.pieces)
				{
					FontFamily ff = p.font.FontFamily;
					float ascent = p.font.Size * ff.GetCellAscent(p.font.Style) / ff.GetEmHeight(p.font.Style);
					using (SolidBrush brush = new SolidBrush(p.color))
					{
						vg.DrawString(p.text, p.font, brush, new PointF(x + p.x, baseline - ascent), this.outFormat);
					}
					if (p.underline || p.strike)
					{
						float w = this.Measure(vg, p.text.TrimEnd(), p.font);
						using (Pen pen = new Pen(p.color, Math.Max(1, p.font.Size / 15)))
						{
							if (p.underline)
							{
								vg.DrawLine(pen, x + p.x, baseline + p.font.Size / 8, x + p.x + w, baseline + p.font.Size / 8);
							}
							if (p.strike)
							{
								vg.DrawLine(pen, x + p.x, baseline - p.font.Size / 4, x + p.x + w, baseline - p.font.Size / 4);
							}
						}
					}
				}
				y += l.height;
			}
		}

		/// <summary>
		/// The width of text as vg draws it: in Pdf mode by the PDF's own fonts.
		/// </summary>
		private float Measure(ViewGraphics vg, string text, Font font)
		{
			if (vg.GraphicsMode == GraphicsMode.Pdf)
			{
				return vg.GetTextSize(text, font);
			}
			return this.outMeasure.MeasureString(text, font, PointF.Empty, this.outFormat).Width;
		}

		/// <summary>
		/// A font of size pixels; style bits 1 bold, 2 italic.
		/// </summary>
		private Font GetFont(string name, float size, int style)
		{
			string key = name + "|" + size + "|" + (style & 3);
			Font font;
			if (!this.outFonts.TryGetValue(key, out font))
			{
				font = new Font(name ?? "Arial", Math.Max(size, 1), (FontStyle)(style & 3), GraphicsUnit.Pixel);
				this.outFonts.Add(key, font);
				this.outTrash.Add(font);
			}
			return font;
		}
	}
}
