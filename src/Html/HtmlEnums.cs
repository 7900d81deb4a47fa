namespace JalvoRia.Html
{
	/// <summary>
	/// All selects every cell, DataRow column x, DataColumn row y, Format the cell (x, y).
	/// </summary>
	public enum SelectMethod { All, DataRow, DataColumn, Format }

	public enum TableZone { All }

	public enum BorderStyle { None, Solid, Dashed, Dotted, Double }

	public enum FontStyle { Normal, Italic }

	public enum FontVariant { Normal }

	public enum FontWeight { Normal, Bold }

	public enum TextAlign { Left, Center, Right, Justify }

	public enum VerticalAlign { Top, Middle, Bottom }

	/// <summary>
	/// The input kind of a cell; None gives plain content.
	/// </summary>
	public enum ValueType { None, Text, Numeric, Date, Formula, MultiLineFormula, List }
}
