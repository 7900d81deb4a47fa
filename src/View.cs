using System;
using System.Collections.Generic;
using System.Drawing;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Lays sheets out into printed pages and draws them.
	/// </summary>
	public partial class View
	{
		private Document document;

		/// <summary>device units per inch of the output, set by SetDpi</summary>
		private int dpiX = 96;
		private int dpiY = 96;

		/// <summary>every page MakeItem has laid out, in output order</summary>
		private List<PageData> pages;

		public Document Document
		{
			get { return document; }
			set { document = value; }
		}

		public void SetDpi(int dpiX, int dpiY)
		{
			this.dpiX = dpiX;
			this.dpiY = dpiY;
		}

		/// <summary>
		/// Scales the sheet, splits it into pages and appends one PageData per page.
		/// </summary>
		public void MakeItem(ViewData viewData, int sheetIndex, ref List<PageData> pages) { throw new NotImplementedException(); }

		/// <summary>
		/// A small bitmap of Excel fill pattern fls (2 to 18), null for 0 and 1.
		/// </summary>
		public Bitmap GetPattern(int fls, int fore, int back) { throw new NotImplementedException(); }
	}
}
