using System;
using System.Collections.Generic;
using System.IO;

namespace JalvoRia.ExcelCreator
{
	public partial class View
	{
		public event EventHandler<PDFPageSavedEventArgs> PDFPageSaved;

		public event EventHandler<ImagePageSavedEventArgs> ImagePageSaved;

		public List<CanvasImage> CanvasImages { get; set; }

		public bool IsPdfSaved { get; private set; }

		public ErrorNo SavePdf(Stream stream, int sheetCount) { throw new NotImplementedException(); }

		public void SaveImage(int sheetCount) { throw new NotImplementedException(); }
	}
}
