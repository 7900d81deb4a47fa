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
		/// Scales the sheet, splits it into pages as Excel prints it (down, then across) and appends
		/// one PageData per page.
		/// </summary>
		public void MakeItem(ViewData viewData, int sheetIndex, ref List<PageData> pages)
		{
			for (int i = 0; i < viewData.cellWidth.Length; i++)
			{
				viewData.cellWidth[i] = viewData.cellWidth[i] * viewData.scale / 100;
			}
			for (int i = 0; i < viewData.cellHeight.Length; i++)
			{
				viewData.cellHeight[i] = viewData.cellHeight[i] * viewData.scale / 100;
			}
			double width = viewData.orientation == 1 ? viewData.paperHeight : viewData.paperWidth;
			double height = viewData.orientation == 1 ? viewData.paperWidth : viewData.paperHeight;
			int areaWidth = (int)((width / 25.4 - viewData.marginLeft - viewData.marginRight) * 96.0);
			int areaHeight = (int)((height / 25.4 - viewData.marginTop - viewData.marginBottom) * 96.0);
			List<Point> colSpans = Split(viewData.cellWidth, areaWidth, viewData.colBreaks, PrintTitle(viewData.printTitleColumns));
			List<Point> rowSpans = Split(viewData.cellHeight, areaHeight, viewData.rowBreaks, PrintTitle(viewData.printTitleRows));

			if (pages == null)
			{
				pages = new List<PageData>();
			}
			List<Rectangle> pageRect = new List<Rectangle>();
			foreach (Point cols in colSpans)
			{
				foreach (Point rows in rowSpans)
				{
					pages.Add(new PageData { sheetIndex = sheetIndex, pageIndex = pageRect.Count });
					pageRect.Add(new Rectangle(cols.X, rows.X, cols.Y, rows.Y));
				}
			}
			viewData.pageRect = pageRect.ToArray();
			viewData.pageRectCount = pageRect.Count;
			this.pages = pages;
		}

		/// <summary>
		/// The print-title range (X first, Y last) when the document applies print titles, else
		/// (-1, -1).
		/// </summary>
		internal Point PrintTitle(Point titles)
		{
			return this.document != null && this.document.ApplyPrintTitle && titles.X >= 0 ? titles : new Point(-1, -1);
		}

		/// <summary>
		/// Whether a page starting at column or row first repeats the print titles: only once they
		/// lie wholly before it.
		/// </summary>
		internal static bool RepeatsTitle(Point titles, int first)
		{
			return titles.X >= 0 && first > titles.Y;
		}

		/// <summary>
		/// Splits sizes into runs (X first, Y last) that fit area, ending a run after each break; a
		/// run after the print titles has their size less room. A size larger than area gets a run
		/// of its own.
		/// </summary>
		private static List<Point> Split(int[] sizes, int area, int[] breaks, Point titles)
		{
			int titleSize = 0;
			for (int i = Math.Max(titles.X, 0); i <= titles.Y && i < sizes.Length; i++)
			{
				titleSize += sizes[i];
			}
			List<Point> runs = new List<Point>();
			int start = 0;
			while (start < sizes.Length)
			{
				int room = area - (RepeatsTitle(titles, start) ? titleSize : 0);
				int used = sizes[start];
				int end = start;
				while (end + 1 < sizes.Length && Array.IndexOf(breaks, end) < 0 && used + sizes[end + 1] <= room)
				{
					end++;
					used += sizes[end];
				}
				runs.Add(new Point(start, end));
				start = end + 1;
			}
			return runs;
		}

		/// <summary>
		/// An 8x8 bitmap of Excel fill pattern fls (2 to 18) in the foreground and background
		/// colours, null for 0 and 1. Each ulong holds the 8 rows, top row in the high byte, a set
		/// bit drawing the foreground.
		/// </summary>
		public Bitmap GetPattern(int fls, int fore, int back)
		{
			ulong[] patterns =
			{
				0xAA55AA55AA55AA55, 0xDD77DD77DD77DD77, 0x8822882288228822, 0xFFFF0000FFFF0000, 0xCCCCCCCCCCCCCCCC,
				0xCC663399CC663399, 0xCC993366CC993366, 0xCCCC3333CCCC3333, 0xFF66FF99FF66FF99, 0xFF000000FF000000,
				0x8888888888888888, 0x8844221188442211, 0x1122448811224488, 0xFF888888FF888888, 0x9966669999666699,
				0x8800220088002200, 0x8800000022000000
			};
			if (fls < 2 || fls > 18)
			{
				return null;
			}
			Color foreColor = GetColor(fore);
			Color backColor = GetColor(back);
			Bitmap bitmap = new Bitmap(8, 8);
			for (int y = 0; y < 8; y++)
			{
				for (int x = 0; x < 8; x++)
				{
					bool set = ((patterns[fls - 2] >> ((7 - y) * 8 + 7 - x)) & 1) != 0;
					bitmap.SetPixel(x, y, set ? foreColor : backColor);
				}
			}
			return bitmap;
		}

		/// <summary>
		/// A colour read as the document's file type says: a palette index for Excel2003, RGB
		/// stored as 0x00BBGGRR for Excel2007.
		/// </summary>
		private Color GetColor(int color)
		{
			if (this.document.ExcelFileType == ExcelFileType.Excel2003)
			{
				return this.document.GetPalette(color);
			}
			return Color.FromArgb(Tools.GetColorRGB(color) | unchecked((int)0xFF000000));
		}
	}
}
