using System;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// The PDF graphics' transform, kept as a System.Drawing matrix.
	/// </summary>
	public class Matrix
	{
		public Matrix(System.Drawing.Drawing2D.Matrix matrix) { throw new NotImplementedException(); }

		public System.Drawing.Drawing2D.Matrix TransformMatrix { get { throw new NotImplementedException(); } }
	}
}
