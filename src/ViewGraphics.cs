using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;

namespace JalvoRia.ExcelCreator {
	/// <summary>
	/// virtual drawing class.
	/// </summary>
	public class ViewGraphics{
		/// <summary>
		/// Graphics mode with no surface set. Drawing requires Graphics to be assigned first.
		/// </summary>
		public ViewGraphics() {
			graphicsMode = GraphicsMode.Graphics;
			this.viewGraphics = null;
			this.pdfGraphics = null;
			this.imageType = ImageObject.ImageType.Bitmap;
		}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="g"></param>
		/// <param name="graphicsMode"></param>
		public ViewGraphics(Graphics g, GraphicsMode graphicsMode) {
			this.graphicsMode = graphicsMode;
			this.viewGraphics = g;
			this.pdfGraphics = null;
			this.imageType = ImageObject.ImageType.Bitmap;
		}
		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="g"></param>
		/// <param name="pg"></param>
		/// <param name="doc"></param>
		/// <param name="graphicsMode"></param>
		public ViewGraphics(Graphics g, JalvoRia.PDF.Drawing.Graphics pg, JalvoRia.PDF.Document doc, GraphicsMode graphicsMode) {
			this.graphicsMode = graphicsMode;
			this.viewGraphics = g;
			this.pdfGraphics = pg;
			this.document = doc;
			this.imageType = ImageObject.ImageType.Bitmap;
			// The document must not be null, since its resources are set at once.
			// disableTransparent is still at its default here.
			this.document.Resources.ImageType = this.imageType;
			this.document.Resources.DisableTransparent = disableTransparent;
		}
		/// <summary>
		/// graphics mode
		/// </summary>
		public GraphicsMode GraphicsMode {
			get {
				return graphicsMode;
			}
			set {
				this.graphicsMode = value;
			}
		}
		/// <summary>
		/// graphics
		/// </summary>
		public Graphics Graphics {
			get {
				return viewGraphics;
			}
			set {
				viewGraphics = value;
			}
		}
		/// <summary>
		/// graphics
		/// </summary>
		public JalvoRia.PDF.Drawing.Graphics PDFGraphics {
			get {
				return pdfGraphics;
			}
			set {
				pdfGraphics = value;
			}
		}
		/// <summary>
		/// image type
		/// </summary>
		public ImageObject.ImageType ImageType {
			// The type is also pushed into the document's resources when a document exists, so
			// that later images use it.
			set {
				this.imageType = value;
				if (this.document != null) {
					this.document.Resources.ImageType = this.imageType;
				}
			}
		}
		/// <summary>
		/// get matrix set.
		/// </summary>
		public Matrix Transform {
			// Calc mode shares the view transform, and any unknown mode falls back to it.
			get {
				switch(graphicsMode) {
					case GraphicsMode.Graphics:
					case GraphicsMode.Calc:
						return viewGraphics.Transform;
					case GraphicsMode.Pdf:
						return pdfGraphics.Transform.TransformMatrix;
					default:
						return viewGraphics.Transform;
				}
			}
			set {
				switch(graphicsMode) {
					case GraphicsMode.Graphics:
					case GraphicsMode.Calc:
						viewGraphics.Transform = value;
						break;
					case GraphicsMode.Pdf:
						// The System.Drawing matrix is wrapped in a new PDF matrix.
						pdfGraphics.Transform = new JalvoRia.PDF.Drawing.Matrix(value);
						break;
				}
			}
		}
		/// <summary>
		/// get draw rectangle.
		/// </summary>
		public RectangleF Bounds {
			// The union of every area recorded in Calc mode, in page coordinates and clipped. It
			// stays empty until something is recorded.
			get {
				return rcBounds;
			}
		}
		#region fill
		/// <summary>
		/// FillRectangle
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="rect"></param>
		public void FillRectangle(Brush brush, Rectangle rect) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillRectangle(brush, rect);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillRectangle(brush, rect);
					break;
			}
		}
		/// <summary>
		/// FillRectangle
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="rect"></param>
		public void FillRectangle(Brush brush, RectangleF rect) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillRectangle(brush, rect);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillRectangle(brush, rect);
					break;
			}
		}
		/// <summary>
		/// FillRectangle
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void FillRectangle(Brush brush, int x, int y, int width, int height) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillRectangle(brush, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillRectangle(brush, x, y, width, height);
					break;
			}
		}
		/// <summary>
		/// FillRectangle
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void FillRectangle(Brush brush, float x, float y, float width, float height) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillRectangle(brush, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillRectangle(brush, x, y, width, height);
					break;
			}
		}
		/// <summary>
		/// FillPolygon
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="pt"></param>
		public void FillPolygon(Brush brush, Point[] pt) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillPolygon(brush, pt);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillPolygon(brush, pt);
					break;
			}
		}
		/// <summary>
		/// FillPolygon
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="pt"></param>
		public void FillPolygon(Brush brush, PointF[] pt) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillPolygon(brush, pt);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillPolygon(brush, pt);
					break;
			}
		}
		/// <summary>
		/// FillPolygon
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="pt"></param>
		/// <param name="fillMode"></param>
		public void FillPolygon(Brush brush, Point[] pt, FillMode fillMode) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillPolygon(brush, pt, fillMode);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillPolygon(brush, pt, fillMode);
					break;
			}
		}
		/// <summary>
		/// FillPolygon
		/// </summary>
		/// <param name="brush"></param>
		/// <param name="pt"></param>
		/// <param name="fillMode"></param>
		public void FillPolygon(Brush brush, PointF[] pt, FillMode fillMode) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.FillPolygon(brush, pt, fillMode);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.FillPolygon(brush, pt, fillMode);
					break;
			}
		}
		#endregion
		#region draw
		/// <summary>
		/// DrawLine
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="pt1"></param>
		/// <param name="pt2"></param>
		public void DrawLine(Pen pen, Point pt1, Point pt2) {
			//for the solution of bug 0019116
			if(pt1.X == pt2.X && pt1.Y == pt2.Y) {
				using(SolidBrush brush = new SolidBrush(pen.Color))
					this.FillRectangle(brush, new Rectangle(pt1.X, pt1.Y, 1, 1));
				return;
			}
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawLine(pen, pt1, pt2);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(pt1.X, pt1.Y, pt2.X, pt2.Y));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawLine(pen, pt1, pt2);
					break;
			}
		}
		/// <summary>
		/// DrawLine
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="pt1"></param>
		/// <param name="pt2"></param>
		public void DrawLine(Pen pen, PointF pt1, PointF pt2) {
			//for the solution of bug 0019116
			if(pt1.X == pt2.X && pt1.Y == pt2.Y) {
				using(SolidBrush brush = new SolidBrush(pen.Color))
					this.FillRectangle(brush, new RectangleF(pt1.X, pt1.Y, 1, 1));
				return;
			}
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawLine(pen, pt1, pt2);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(pt1.X, pt1.Y, pt2.X, pt2.Y));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawLine(pen, pt1, pt2);
					break;
			}
		}
		/// <summary>
		/// DrawLine
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void DrawLine(Pen pen, int x, int y, int width, int height) {
			// Despite their names, width and height here are the end point coordinates (x2, y2),
			// not sizes. GetRectPoints therefore gets them directly, unlike FillRectangle, which
			// adds them to x and y.
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawLine(pen, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(x, y, width, height));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawLine(pen, x, y, width, height);
					break;
			}
		}
		/// <summary>
		/// DrawLine
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void DrawLine(Pen pen, float x, float y, float width, float height) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawLine(pen, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(x, y, width, height));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawLine(pen, x, y, width, height);
					break;
			}
		}
		/// <summary>
		/// DrawRectangle
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="rect"></param>
		public void DrawRectangle(Pen pen, Rectangle rect) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawRectangle(pen, rect);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawRectangle(pen, rect);
					break;
			}
		}
		/// <summary>
		/// DrawRectangle
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void DrawRectangle(Pen pen, int x, int y, int width, int height) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawRectangle(pen, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawRectangle(pen, x, y, width, height);
					break;
			}
		}
		/// <summary>
		/// DrawRectangle
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void DrawRectangle(Pen pen, float x, float y, float width, float height) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawRectangle(pen, x, y, width, height);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(x, y, x + width, y + height));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawRectangle(pen, x, y, width, height);
					break;
			}
		}
		/// <summary>
		/// DrawPolygon
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="pt"></param>
		public void DrawPolygon(Pen pen, Point[] pt) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawPolygon(pen, pt);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawPolygon(pen, pt);
					break;
			}
		}
		/// <summary>
		/// DrawPolygon
		/// </summary>
		/// <param name="pen"></param>
		/// <param name="pt"></param>
		public void DrawPolygon(Pen pen, PointF[] pt) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawPolygon(pen, pt);
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(pt);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawPolygon(pen, pt);
					break;
			}
		}
		/// <summary>
		/// DrawString
		/// </summary>
		/// <param name="s"></param>
		/// <param name="font"></param>
		/// <param name="brush"></param>
		/// <param name="pt"></param>
		public void DrawString(string s, Font font, Brush brush, PointF pt) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawString(s, font, brush, pt);
					break;
				case GraphicsMode.Calc:
					RectangleF rect = GetTextArea(s, font, null);
					rect.X += pt.X;
					rect.Y += pt.Y;
					CalculateDrawArea(GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawString(s, font, brush, pt);
					break;
			}
		}
		/// <summary>
		/// DrawString
		/// </summary>
		/// <param name="s"></param>
		/// <param name="font"></param>
		/// <param name="brush"></param>
		/// <param name="rect"></param>
		public void DrawString(string s, Font font, Brush brush, RectangleF rect) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawString(s, font, brush, rect);
					break;
				case GraphicsMode.Calc:
					// Unlike the point overloads, the text box is cut to the layout rectangle.
					// Text wholly outside it records nothing.
					RectangleF trect = GetTextArea(s, font, null);
					//for the solution of bug 0019572
					//change the text rectangle to the statement to decide whether paint the text.
					trect.X += rect.X;
					trect.Y += rect.Y;
					if(!trect.IntersectsWith(rect)) {
						break;
					}
					trect.Intersect(rect);
					CalculateDrawArea(GetRectPoints(trect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawString(s, font, brush, rect);
					break;
			}
		}
		/// <summary>
		/// DrawString
		/// </summary>
		/// <param name="s"></param>
		/// <param name="font"></param>
		/// <param name="brush"></param>
		/// <param name="pt"></param>
		/// <param name="format"></param>
		public void DrawString(string s, Font font, Brush brush, PointF pt, StringFormat format) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawString(s, font, brush, pt, format);
					break;
				case GraphicsMode.Calc:
					RectangleF rect = GetTextArea(s, font, format);
					rect.X += pt.X;
					rect.Y += pt.Y;
					CalculateDrawArea(GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawString(s, font, brush, pt, format);
					break;
			}
		}
		/// <summary>
		/// DrawString
		/// </summary>
		/// <param name="s"></param>
		/// <param name="font"></param>
		/// <param name="brush"></param>
		/// <param name="rect"></param>
		/// <param name="format"></param>
		public void DrawString(string s, Font font, Brush brush, RectangleF rect, StringFormat format) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawString(s, font, brush, rect, format);
					break;
				case GraphicsMode.Calc:
					// Unlike the point overloads, the text box is cut to the layout rectangle.
					// Text wholly outside it records nothing.
					RectangleF trect = GetTextArea(s, font, format);
					//for the solution of bug 0019572
					//change the text rectangle to the statement to decide whether paint the text.
					// Far-aligned text comes with a negative width and ends at the right edge of the
					// layout rectangle; GetDrawArea turns it back into a normal box.
					trect.X += (trect.Width < 0) ? rect.Right : rect.X;
					trect.Y += rect.Y;
					trect = GetDrawArea(GetRectPoints(trect));
					if(!trect.IntersectsWith(rect)) {
						break;
					}
					trect.Intersect(rect);
					CalculateDrawArea(GetRectPoints(trect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawString(s, font, brush, rect, format);
					break;
			}
		}
		/// <summary>
		/// DrawString
		/// </summary>
		/// <param name="s"></param>
		/// <param name="font"></param>
		/// <param name="brush"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void DrawString(string s, Font font, Brush brush, float x, float y) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawString(s, font, brush, x, y);
					break;
				case GraphicsMode.Calc:
					RectangleF rect = GetTextArea(s, font, null);
					rect.X += x;
					rect.Y += y;
					CalculateDrawArea(GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawString(s, font, brush, x, y);
					break;
			}
		}
		/// <summary>
		/// DrawString
		/// </summary>
		/// <param name="s"></param>
		/// <param name="font"></param>
		/// <param name="brush"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="format"></param>
		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					viewGraphics.DrawString(s, font, brush, x, y, format);
					break;
				case GraphicsMode.Calc:
					RectangleF rect = GetTextArea(s, font, format);
					rect.X += x;
					rect.Y += y;
					CalculateDrawArea(GetRectPoints(rect));
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.DrawString(s, font, brush, x, y, format);
					break;
			}
		}
		/// <summary>
		/// DrawImage
		/// </summary>
		/// <param name="imageData"></param>
		/// <param name="iType"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void DrawImage(byte[] imageData, Type iType, int x, int y) {
			this.DrawImage(imageData, iType, new Point(x, y));
		}
		/// <summary>
		/// DrawImage
		/// </summary>
		/// <param name="imageData"></param>
		/// <param name="iType"></param>
		/// <param name="rectangle"></param>
		public void DrawImage(byte[] imageData, Type iType, Rectangle rectangle) {
			ImageBinary ib = null;
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					ib = new ImageBinary(imageData, iType);
					viewGraphics.DrawImage(ib.ReadImage(), rectangle);
					ib.CloseImage();
					break;
				case GraphicsMode.Calc:
					CalculateDrawArea(GetRectPoints(rectangle));
					break;
				case GraphicsMode.Pdf:
					ib = new ImageBinary(imageData, iType);
					pdfGraphics.DrawImage(ib, rectangle);
					break;
			}
		}
		/// <summary>
		/// DrawImage
		/// </summary>
		/// <param name="imageData"></param>
		/// <param name="iType"></param>
		/// <param name="point"></param>
		public void DrawImage(byte[] imageData, Type iType, Point point) {
			ImageBinary ib = null;
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					ib = new ImageBinary(imageData, iType);
					viewGraphics.DrawImage(ib.ReadImage(), point);
					ib.CloseImage();
					break;
				case GraphicsMode.Calc:
					// Without a size, the area comes from the decoded image's own pixel width and
					// height, so the image is decoded even in Calc mode.
					ib = new ImageBinary(imageData, iType);
					Image image = ib.ReadImage();
					CalculateDrawArea(GetRectPoints(point.X, point.Y, point.X + image.Width, point.Y + image.Height));
					image = null;
					ib.CloseImage();
					break;
				case GraphicsMode.Pdf:
					ib = new ImageBinary(imageData, iType);
					pdfGraphics.DrawImage(ib, point);
					break;
			}
		}
		/// <summary>
		/// resize image binary and convert it to png binary.
		/// </summary>
		/// <param name="imageBinary"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <returns></returns>
		public static byte[] ResizeEmfToBmpBinary(byte[] imageBinary, int width, int height) {
			// Decodes the bytes, scales them to width by height, and returns them as PNG. Every
			// stream and bitmap is released before returning.
			MemoryStream imageStream = new MemoryStream(imageBinary);
			Bitmap originalImage = new Bitmap(imageStream);
			Bitmap newImage = new Bitmap(originalImage, width, height);
			MemoryStream dataStream = new MemoryStream();
			newImage.Save(dataStream, ImageFormat.Png);
			byte[] pngBinary = dataStream.ToArray();
			dataStream.Close();
			dataStream.Dispose();
			newImage.Dispose();
			originalImage.Dispose();
			imageStream.Close();
			imageStream.Dispose();
			return pngBinary;
		}
		#endregion
		#region TextMap
		/// <summary>
		/// GetTextSize
		/// </summary>
		/// <param name="text"></param>
		/// <param name="font"></param>
		/// <returns></returns>
		public float GetTextSize(string text, Font font) {
			// A size is returned only in Pdf mode. Every other mode gives 0.
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
					return 0.0f;
				case GraphicsMode.Pdf:
					return pdfGraphics.GetTextSize(text, font);
			}
			return 0.0f;
		}
		#endregion
		#region Clip method
		/// <summary>
		/// SetClip
		/// </summary>
		/// <param name="path"></param>
		public void SetClip(GraphicsPath path) {
			// Calc mode keeps the clip on viewGraphics, because CalculateDrawArea reads ClipBounds
			// from it.
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(path);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.SetClip(path);
					break;
			}
		}
		/// <summary>
		/// SetClip
		/// </summary>
		/// <param name="rect"></param>
		public void SetClip(Rectangle rect) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(rect);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.SetClip(rect);
					break;
			}
		}
		/// <summary>
		/// SetClip
		/// </summary>
		/// <param name="rect"></param>
		public void SetClip(RectangleF rect) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(rect);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.SetClip(rect);
					break;
			}
		}
		/// <summary>
		/// SetClip
		/// </summary>
		/// <param name="region"></param>
		/// <param name="combineMode"></param>
		public void SetClip(Region region, CombineMode combineMode) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(region, combineMode);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.SetClip(region, combineMode);
					break;
			}
		}
		/// <summary>
		/// SetClip
		/// </summary>
		/// <param name="path"></param>
		/// <param name="combineMode"></param>
		public void SetClip(GraphicsPath path, CombineMode combineMode) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(path, combineMode);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.SetClip(path, combineMode);
					break;
			}
		}
		/// <summary>
		/// SetClip
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="combineMode"></param>
		public void SetClip(Rectangle rect, CombineMode combineMode) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(rect, combineMode);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.SetClip(rect, combineMode);
					break;
			}
		}
		/// <summary>
		/// SetClip
		/// </summary>
		/// <param name="rect"></param>
		/// <param name="combineMode"></param>
		public void SetClip(RectangleF rect, CombineMode combineMode) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(rect, combineMode);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.SetClip(rect, combineMode);
					break;
			}
		}
		/// <summary>
		/// ResetClip
		/// </summary>
		/// <param name="region"></param>
		/// <param name="combineMode"></param>
		public void ResetClip(Region region, CombineMode combineMode) {
			// In the screen and Calc modes the clip is replaced by the given region. In Pdf mode
			// the arguments are ignored and the clip is reset.
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.SetClip(region, combineMode);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.ResetClip();
					break;
			}
		}
		#endregion
		#region change matrix
		/// <summary>
		/// MultiplyTransform
		/// </summary>
		/// <param name="matrix"></param>
		public void MultiplyTransform(Matrix matrix) {
			// Calc mode applies transforms to viewGraphics, because CalculateDrawArea maps
			// recorded points through that transform.
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.MultiplyTransform(matrix);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.MultiplyTransform(matrix);
					break;
			}
		}
		/// <summary>
		/// MultiplyTransform
		/// </summary>
		/// <param name="matrix"></param>
		/// <param name="order"></param>
		public void MultiplyTransform(Matrix matrix, MatrixOrder order) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.MultiplyTransform(matrix, order);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.MultiplyTransform(matrix, order);
					break;
			}
		}
		/// <summary>
		/// RotateTransform
		/// </summary>
		/// <param name="angle"></param>
		public void RotateTransform(float angle) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.RotateTransform(angle);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.RotateTransform(angle);
					break;
			}
		}
		/// <summary>
		/// RotateTransform
		/// </summary>
		/// <param name="angle"></param>
		/// <param name="order"></param>
		public void RotateTransform(float angle, MatrixOrder order) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.RotateTransform(angle, order);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.RotateTransform(angle, order);
					break;
			}
		}
		/// <summary>
		/// ScaleTransform
		/// </summary>
		/// <param name="sx"></param>
		/// <param name="sy"></param>
		public void ScaleTransform(float sx, float sy) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.ScaleTransform(sx, sy);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.ScaleTransform(sx, sy);
					break;
			}
		}
		/// <summary>
		/// ScaleTransform
		/// </summary>
		/// <param name="sx"></param>
		/// <param name="sy"></param>
		/// <param name="order"></param>
		public void ScaleTransform(float sx, float sy, MatrixOrder order) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.ScaleTransform(sx, sy, order);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.ScaleTransform(sx, sy, order);
					break;
			}
		}
		/// <summary>
		/// TranslateTransform
		/// </summary>
		/// <param name="dx"></param>
		/// <param name="dy"></param>
		public void TranslateTransform(float dx, float dy) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.TranslateTransform(dx, dy);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.TranslateTransform(dx, dy);
					break;
			}
		}
		/// <summary>
		/// TranslateTransform
		/// </summary>
		/// <param name="dx"></param>
		/// <param name="dy"></param>
		/// <param name="order"></param>
		public void TranslateTransform(float dx, float dy, MatrixOrder order) {
			switch(graphicsMode) {
				case GraphicsMode.Graphics:
				case GraphicsMode.Calc:
					viewGraphics.TranslateTransform(dx, dy, order);
					break;
				case GraphicsMode.Pdf:
					pdfGraphics.TranslateTransform(dx, dy, order);
					break;
			}
		}
		#endregion
		#region Miscellaneous
		/// <summary>
		/// Calculates the outside bounding box of the bounds of the displayed uvs characters.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="font"></param>
		/// <returns></returns>
		public RectangleF MeasureCharacterRanges(string value, Font font) {
			return this.MeasureCharacterRanges(new UVSString(value), font);
		}
		/// <summary>
		/// Calculates the outside bounding box of the bounds of the displayed uvs characters.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="font"></param>
		/// <returns></returns>
		public RectangleF MeasureCharacterRanges(UVSString value, Font font) {
			StringBuilder sb = new StringBuilder();
			foreach (UInt32 c in value) {
				UInt32[] uvs = UVSString.GetCodeWithUVS(c);
				sb.Append(UVSString.ConvertFromUtf32(uvs[0]));

			}
			string text = sb.ToString();
			// The single character range is widened to cover the whole stripped text. regions[0]
			// is then the box of all displayed characters. The range and format fields are shared,
			// so this method is not reentrant.
			characterRanges[0].Length = text.Length;
			stringFormat.SetMeasurableCharacterRanges(characterRanges);
			// This always measures on viewGraphics, whatever the mode, inside the fixed 65536 by
			// 65536 layout rectangle.
			Region[] regions = viewGraphics.MeasureCharacterRanges(text, font, rcLayout, stringFormat);
			// The bounds are read before the regions are disposed. Each region owns a GDI+ handle.
			RectangleF rect = regions[0].GetBounds(viewGraphics);
			foreach (Region region in regions) {
				region.Dispose();
			}
			return rect;
		}
		#endregion
		#region sub method
		// get api.
		[DllImport("gdi32.dll", CharSet = CharSet.Auto)]
		private static extern bool TextOut(IntPtr hdc,int nXStart,int nYStart,string lpString,int cbString);
		[DllImport("gdi32.dll")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
		[DllImport("gdi32.dll")]
		private static extern int SetBkMode(IntPtr hdc, int iBkMode);
		[DllImport("gdi32.dll")]
		public static extern IntPtr DeleteObject(IntPtr hObject);
		#endregion
		#region private method
		// draw area
		private void CalculateDrawArea(Point[] points) {
			if(points == null)
				return;
			PointF[] relpos = new PointF[points.Length];
			for(int i=0 ; i<points.Length ; i++)
				relpos[i] = new PointF(points[i].X, points[i].Y);
			CalculateDrawArea(relpos);
		}
		/// <summary>
		/// Adds the page-space bounding box of the given world points to rcBounds. The points are
		/// mapped through the current view transform, then cut to the current clip. A shape that
		/// lies wholly outside the clip leaves rcBounds unchanged. This needs viewGraphics even in
		/// Calc mode.
		/// </summary>
		private void CalculateDrawArea(PointF[] points) {
			if(points == null)
				return;
			// get translate and mirroe attribute.
			float[] matrix = viewGraphics.Transform.Elements;
			// ClipBounds is in world units, so it is mapped to page space like the points.
			RectangleF clip = GetDrawArea(ConvertPagePoints(GetRectPoints(viewGraphics.ClipBounds), matrix));
			PointF[] relpos = ConvertPagePoints(points, matrix);
			// statment draw points
			RectangleF area = GetDrawArea(relpos);
			if(!area.IntersectsWith(clip))
				return;
			area.Intersect(clip);
			// rcBounds still equal to its 0,0,0,0 start means nothing has been recorded yet, so the
			// first area replaces it. A union with that rectangle would wrongly pull the origin
			// into the area. A recorded line has no height or width and is kept like any area.
			if(this.rcBounds == RectangleF.Empty) {
				this.rcBounds = area;
			}
			else {
				this.rcBounds = RectangleF.Union(this.rcBounds, area);
			}
		}
		// RectangleBounds ParallelogramPositions
		private PointF[] GetRectPoints(Rectangle rect) {
			return GetRectPoints(rect.X, rect.Y, rect.Right, rect.Bottom);
		}
		private PointF[] GetRectPoints(RectangleF rect) {
			return GetRectPoints(rect.X, rect.Y, rect.Right, rect.Bottom);
		}
		private PointF[] GetRectPoints(float sx, float sy, float ex, float ey) {
			return new PointF[] {
				new PointF(sx, sy),
				new PointF(ex, sy),
				new PointF(ex, ey),
				new PointF(sx, ey)
			};
		}
		/// <summary>
		/// The affine argument is not used. The elements are read again from the current view
		/// transform.
		/// </summary>
		private PointF[] ConvertPagePoints(PointF[] worldPoints, float[] affine) {
			PointF[] pagePoints = new PointF[worldPoints.Length];
			float[] matrix = viewGraphics.Transform.Elements;
			for(int i=0 ; i<pagePoints.Length ; i++)
				pagePoints[i] = ConvertPagePoint(worldPoints[i].X, worldPoints[i].Y, matrix);
			return pagePoints;
		}
		/// <summary>
		/// The matrix elements are ordered [m11, m12, m21, m22, dx, dy]. For example, a scale of 2
		/// with dx = 10 maps (3, 4) to (16, 8).
		/// </summary>
		private PointF ConvertPagePoint(float wx, float wy, float[] affine) {
			return new PointF(
				wx * affine[0] + wy * affine[2] + 1 * affine[4],
				wx * affine[1] + wy * affine[3] + 1 * affine[5]);
		}
		/// <summary>
		/// An empty array leaves the min and max values at their starting extremes, so a non-empty
		/// point list is required.
		/// </summary>
		private RectangleF GetDrawArea(PointF[] pagePoints) {
			float minX = float.MaxValue;
			float minY = float.MaxValue;
			float maxX = float.MinValue;
			float maxY = float.MinValue;
			foreach(PointF points in pagePoints) {
				if(minX > points.X)
					minX = points.X;
				if(minY > points.Y)
					minY = points.Y;
				if(maxX < points.X)
					maxX = points.X;
				if(maxY < points.Y)
					maxY = points.Y;
			}
			return new RectangleF(minX, minY, maxX-minX, maxY-minY);
		}
		private RectangleF GetTextArea(string message, Font font, StringFormat format) {
			StringFormat sf = null;
			if(format == null) {
				sf = new StringFormat();
			}
			else {
				sf = (StringFormat)format.Clone();
			}
			Matrix matrix = viewGraphics.Transform;
			Region region = viewGraphics.Clip;
			viewGraphics.ResetTransform();
			viewGraphics.ResetClip();
			// Variation selectors are stripped so that only the base code point of each character
			// is measured. This matches MeasureCharacterRanges.
			if(new UVSString(message).IsContainedUVS()) {
				StringBuilder sb = new StringBuilder();
				foreach (UInt32 c in new UVSString(message)) {
					UInt32[] uvs = UVSString.GetCodeWithUVS(c);
					sb.Append(UVSString.ConvertFromUtf32(uvs[0]));
				}
				message = sb.ToString();
			}
			// The text is measured with the identity transform and no clip, so the size is in
			// world units of the string itself. The caller adds the position, and
			// CalculateDrawArea applies the transform and clip afterwards. The 65536 width only
			// bounds wrapping, so ordinary text is measured on one line.
			SizeF size = viewGraphics.MeasureString(message, font, 65536, sf);
			RectangleF rect = new RectangleF(0, 0, size.Width, size.Height);
			// With Far alignment the text extends left of its anchor, so the width is made
			// negative. For example, a 40-wide string at x = 100 spans 60..100. GetDrawArea takes
			// the min and max of the corners, so the sign is turned back into a normal box.
			if(sf.Alignment == StringAlignment.Far)
				rect.Width = -rect.Width;
			// The saved transform and clip are put back before returning. Without this, measuring
			// text in Calc mode would move or unclip everything drawn after it.
			viewGraphics.Transform = matrix;
			viewGraphics.Clip = region;
			// Both setters copy what they are given, so the copies read above are freed.
			matrix.Dispose();
			region.Dispose();
			sf.Dispose();
			sf = null;
			return rect;
		}
		#endregion
		#region field
		private Graphics viewGraphics;		// virtual drawing object.
		private JalvoRia.PDF.Drawing.Graphics pdfGraphics;
		private GraphicsMode graphicsMode;	// graphics mode.
		private RectangleF rcBounds = new RectangleF(0, 0 ,0, 0);
		private PDF.Document document;
		ImageObject.ImageType imageType;
		private bool disableTransparent;
		// for StringMap.
		CharacterRange[] characterRanges = { new CharacterRange(0, 1) };
		StringFormat stringFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
		/// <summary>
		/// The layout box for measuring text. It is large enough that ordinary text does not wrap.
		/// </summary>
		RectangleF rcLayout = new RectangleF(0.0f, 0.0f, 65536.0f, 65536.0f);
		#endregion
	}
}
