using System.Collections.Generic;
using System.Drawing;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// One sheet as read by Document and laid out by View. A Rectangle of cells means X = first
	/// column, Y = first row, Width = last column, Height = last row, inclusive and 0-based.
	/// </summary>
	public class ViewData
	{
		public string sheetName;
		/// <summary>print scale in percent</summary>
		public int scale = 100;
		/// <summary>pixels at 96 dpi at 100 %, 0 when hidden; MakeItem applies the scale once</summary>
		public int[] cellWidth = new int[0];
		public int[] cellHeight = new int[0];
		public List<CellData> cellData = new List<CellData>();
		/// <summary>[0] is the default format</summary>
		public List<CellAttrInfo> attrInfo = new List<CellAttrInfo>();
		/// <summary>[0] is the default font</summary>
		public List<FontInfo> fontInfo = new List<FontInfo>();
		public string defFontName;
		public double defFontPoint;
		public int defFontStyle;
		public int defFontULine;
		public Rectangle[] mergeRectArray;
		public Hyperlink[] hyperlinks;
		public int shapeCount;
		public List<ShapeInfo> shapeInfo = new List<ShapeInfo>();
		public DataValidation[] dataValidations;
		public ConditionalFormatting[] conditionalFormattings;
		/// <summary>Excel's &amp;L&amp;C&amp;R codes as stored</summary>
		public string headerString;
		public string footerString;
		public string paperName;
		/// <summary>mm</summary>
		public double paperWidth;
		public double paperHeight;
		/// <summary>0 portrait, 1 landscape</summary>
		public int orientation;
		/// <summary>margins in inches, as Excel stores them</summary>
		public double marginLeft = 0.7;
		public double marginRight = 0.7;
		public double marginTop = 0.75;
		public double marginBottom = 0.75;
		public double marginHeader = 0.3;
		public double marginFooter = 0.3;
		/// <summary>print-title rows and columns: X first, Y last, -1 when none</summary>
		public Point printTitleRows = new Point(-1, -1);
		public Point printTitleColumns = new Point(-1, -1);
		/// <summary>a page ends after each listed row or column</summary>
		public int[] rowBreaks = new int[0];
		public int[] colBreaks = new int[0];
		/// <summary>set by View.MakeItem</summary>
		public Rectangle[] pageRect;
		public int pageRectCount;
	}

	public class CellData
	{
		/// <summary>the cell or its merged range</summary>
		public Rectangle start;
		/// <summary>the range its text is drawn over</summary>
		public Rectangle end;
		/// <summary>offset of its record in the Document's stream, -1 for a placeholder</summary>
		public long pos = -1;
		/// <summary>0 empty, 1 string or boolean, 2 integer, 3 double, 4 date-time, 5 error</summary>
		public int type;
		public string fmt;
		/// <summary>text without '='</summary>
		public string formula;
		public bool isValidFormula;
		public bool isNamedCell;
		/// <summary>1, -1 or 0 for numbers</summary>
		public int sign = 1;

		public CellData CopyTo()
		{
			return (CellData)MemberwiseClone();
		}
	}

	public class CellAttrInfo
	{
		/// <summary>Excel's fill pattern, 0 none, 1 solid, 2-18 patterns</summary>
		public short fls;
		public int icvFore;
		public int icvBack;
		public int icvTop;
		public int icvBottom;
		public int icvLeft;
		public int icvRight;
		/// <summary>BorderWidth codes</summary>
		public short dgTop;
		public short dgBottom;
		public short dgLeft;
		public short dgRight;
		public short fLocked = 1;
		public short fWrap;
		/// <summary>index into ViewData.fontInfo</summary>
		public int ifnt;
		/// <summary>Excel's horizontal code 0-7</summary>
		public int alc;
		/// <summary>AlignmentStyle code</summary>
		public int alcV = (int)AlignmentStyle.Bottom;
	}

	/// <summary>
	/// A conditional format's differential format: -1 keeps the cell's own, 0 means off or removed.
	/// </summary>
	public class Formatting : CellAttrInfo
	{
		public int i = -1;
		public int b = -1;
		public int u = -1;
		public int strike = -1;
		/// <summary>palette index</summary>
		public short indexed;
		/// <summary>0x00BBGGRR</summary>
		public int rgb;
		/// <summary>null keeps the cell's</summary>
		public string formatCode;
		public short ifmt;

		public Formatting()
		{
			fls = -1;
			dgTop = dgBottom = dgLeft = dgRight = -1;
			fLocked = -1;
		}

		public Formatting CopyTo()
		{
			return (Formatting)MemberwiseClone();
		}
	}

	public class FontInfo
	{
		public string fontName;
		/// <summary>points at 100 %</summary>
		public double fontPoint;
		/// <summary>bits: 1 bold, 2 italic, 4 strike-through, 8 superscript, 16 subscript</summary>
		public int fontStyle;
		/// <summary>0 none, else Excel's underline code</summary>
		public int fontULine;
		public int fontColor;
	}

	public class TextInfo : FontInfo
	{
		public string text;
	}

	public class ConditionalFormatting
	{
		public List<ConditionalFormattingRule> cfRules = new List<ConditionalFormattingRule>();
	}

	public class ConditionalFormattingRule
	{
		/// <summary>the cells where the rule holds: X column, Y row</summary>
		public Point[] fitPosition;
		public Formatting dxf;
	}

	public class CellPosition
	{
		public int sx;
		public int sy;
		public int ex;
		public int ey;
	}

	public class Hyperlink
	{
		public CellPosition cellPosition;
		public string hyperlink;
	}

	public class DataValidation
	{
		public DataValidationType type;
		public DataValidationOperator _operator;
		public double min;
		public double max;
		public string error;
		/// <summary>list items</summary>
		public string[] data;
		public List<CellPosition> cellPositions = new List<CellPosition>();
	}

	public class ShapeInfo
	{
		/// <summary>anchor cells</summary>
		public Rectangle rect;
		/// <summary>offsets inside the first and last anchor cell</summary>
		public Rectangle rectRelative;
		public byte[] image;
	}

	/// <summary>
	/// One printed page: which ViewData (sheet) and which of its pageRect it shows.
	/// </summary>
	public class PageData
	{
		public int sheetIndex;
		public int pageIndex;
	}
}
