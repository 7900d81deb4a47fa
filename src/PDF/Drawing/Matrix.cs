using System;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// The PDF graphics' transform, kept as a System.Drawing matrix.
	/// </summary>
	public class Matrix
	{
		private readonly System.Drawing.Drawing2D.Matrix matrix;

		public Matrix(System.Drawing.Drawing2D.Matrix matrix)
		{
			this.matrix = matrix;
		}

		public System.Drawing.Drawing2D.Matrix TransformMatrix
		{
			get { return this.matrix; }
		}
	}
}
