using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using JalvoRia.ExcelCreator;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// Draws on a PDF page in device units at the dpi it was made with.
	/// </summary>
	public class Graphics
	{
		public Matrix Transform
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		public void FillRectangle(Brush brush, RectangleF rect) { throw new NotImplementedException(); }
		public void FillRectangle(Brush brush, float x, float y, float width, float height) { throw new NotImplementedException(); }
		public void FillPolygon(Brush brush, Point[] points) { throw new NotImplementedException(); }
		public void FillPolygon(Brush brush, PointF[] points) { throw new NotImplementedException(); }
		public void FillPolygon(Brush brush, Point[] points, FillMode fillMode) { throw new NotImplementedException(); }
		public void FillPolygon(Brush brush, PointF[] points, FillMode fillMode) { throw new NotImplementedException(); }
		public void DrawLine(Pen pen, PointF pt1, PointF pt2) { throw new NotImplementedException(); }
		public void DrawLine(Pen pen, float x1, float y1, float x2, float y2) { throw new NotImplementedException(); }
		public void DrawRectangle(Pen pen, RectangleF rect) { throw new NotImplementedException(); }
		public void DrawRectangle(Pen pen, float x, float y, float width, float height) { throw new NotImplementedException(); }
		public void DrawPolygon(Pen pen, Point[] points) { throw new NotImplementedException(); }
		public void DrawPolygon(Pen pen, PointF[] points) { throw new NotImplementedException(); }
		public void DrawString(string s, Font font, Brush brush, PointF point) { throw new NotImplementedException(); }
		public void DrawString(string s, Font font, Brush brush, PointF point, StringFormat format) { throw new NotImplementedException(); }
		public void DrawString(string s, Font font, Brush brush, RectangleF rect) { throw new NotImplementedException(); }
		public void DrawString(string s, Font font, Brush brush, RectangleF rect, StringFormat format) { throw new NotImplementedException(); }
		public void DrawString(string s, Font font, Brush brush, float x, float y) { throw new NotImplementedException(); }
		public void DrawString(string s, Font font, Brush brush, float x, float y, StringFormat format) { throw new NotImplementedException(); }
		public void DrawImage(ImageBinary image, Rectangle rect) { throw new NotImplementedException(); }
		public void DrawImage(ImageBinary image, Point point) { throw new NotImplementedException(); }
		public float GetTextSize(string text, Font font) { throw new NotImplementedException(); }
		public void SetClip(GraphicsPath path) { throw new NotImplementedException(); }
		public void SetClip(RectangleF rect) { throw new NotImplementedException(); }
		public void SetClip(Region region, CombineMode combineMode) { throw new NotImplementedException(); }
		public void SetClip(GraphicsPath path, CombineMode combineMode) { throw new NotImplementedException(); }
		public void SetClip(RectangleF rect, CombineMode combineMode) { throw new NotImplementedException(); }
		public void ResetClip() { throw new NotImplementedException(); }
		public void MultiplyTransform(System.Drawing.Drawing2D.Matrix matrix) { throw new NotImplementedException(); }
		public void MultiplyTransform(System.Drawing.Drawing2D.Matrix matrix, MatrixOrder order) { throw new NotImplementedException(); }
		public void RotateTransform(float angle) { throw new NotImplementedException(); }
		public void RotateTransform(float angle, MatrixOrder order) { throw new NotImplementedException(); }
		public void ScaleTransform(float sx, float sy) { throw new NotImplementedException(); }
		public void ScaleTransform(float sx, float sy, MatrixOrder order) { throw new NotImplementedException(); }
		public void TranslateTransform(float dx, float dy) { throw new NotImplementedException(); }
		public void TranslateTransform(float dx, float dy, MatrixOrder order) { throw new NotImplementedException(); }
	}
}
