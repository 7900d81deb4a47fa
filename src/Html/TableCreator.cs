using System;

namespace JalvoRia.Html
{
	/// <summary>
	/// Builds an HTML table with its style block, cell by cell.
	/// </summary>
	public class TableCreator
	{
		public TableCreator(string tableId, int columns, int rows, int headerRows, int footerRows, int headerColumns, int footerColumns) { throw new NotImplementedException(); }

		public void SetColWidth(SelectMethod method, TableZone zone, int index, int x, int y, string width) { throw new NotImplementedException(); }
		public void SetRowHeight(SelectMethod method, TableZone zone, int index, int x, int y, string height) { throw new NotImplementedException(); }
		public void SetBorder(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style) { throw new NotImplementedException(); }
		public void SetBorderTop(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style) { throw new NotImplementedException(); }
		public void SetBorderBottom(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style) { throw new NotImplementedException(); }
		public void SetBorderLeft(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style) { throw new NotImplementedException(); }
		public void SetBorderRight(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style) { throw new NotImplementedException(); }
		public void DeleteBorderTop(SelectMethod method, TableZone zone, int index, int x, int y) { throw new NotImplementedException(); }
		public void DeleteBorderBottom(SelectMethod method, TableZone zone, int index, int x, int y) { throw new NotImplementedException(); }
		public void DeleteBorderLeft(SelectMethod method, TableZone zone, int index, int x, int y) { throw new NotImplementedException(); }
		public void DeleteBorderRight(SelectMethod method, TableZone zone, int index, int x, int y) { throw new NotImplementedException(); }
		public void SetFont(SelectMethod method, TableZone zone, int index, int x, int y, FontStyle style, FontVariant variant, FontWeight weight, string size, string lineHeight, string family) { throw new NotImplementedException(); }
		public void SetColor(SelectMethod method, TableZone zone, int index, int x, int y, string color) { throw new NotImplementedException(); }
		public void SetBackGroundColor(SelectMethod method, TableZone zone, int index, int x, int y, string color) { throw new NotImplementedException(); }
		public void DeleteBackGroundColor(SelectMethod method, TableZone zone, int index, int x, int y, string color) { throw new NotImplementedException(); }
		public void SetTextAlign(SelectMethod method, TableZone zone, int index, int x, int y, TextAlign align) { throw new NotImplementedException(); }
		public void SetVerticalAlign(SelectMethod method, TableZone zone, int index, int x, int y, VerticalAlign align) { throw new NotImplementedException(); }
		public void SetCellValue(SelectMethod method, TableZone zone, int index, int x, int y, string value) { throw new NotImplementedException(); }
		public void SetStyle(SelectMethod method, TableZone zone, int index, int x, int y, string property, string value, bool important) { throw new NotImplementedException(); }
		public void SetClass(SelectMethod method, TableZone zone, int index, int x, int y, string className, bool add) { throw new NotImplementedException(); }
		public void DeleteClass(SelectMethod method, TableZone zone, int index, int x, int y, string className, bool all) { throw new NotImplementedException(); }
		public void SetValueType(SelectMethod method, TableZone zone, int index, int x, int y, ValueType valueType) { throw new NotImplementedException(); }
		public void DeleteValueType(SelectMethod method, TableZone zone, int index, int x, int y, ValueType valueType) { throw new NotImplementedException(); }
		public void SetFormat(SelectMethod method, TableZone zone, int index, int x, int y, string format) { throw new NotImplementedException(); }
		public void SetFormula(SelectMethod method, TableZone zone, int index, int x, int y, string formula) { throw new NotImplementedException(); }
		public void SetVerify(SelectMethod method, TableZone zone, int index, int x, int y, string verify) { throw new NotImplementedException(); }
		public void ConbineCell(int x, int y, int width, int height) { throw new NotImplementedException(); }
		public void AddStyleSheet(string selector, string property, string value) { throw new NotImplementedException(); }
		public void AddImage(int x, int y, int offsetX, int offsetY, string width, string height, string source, string id) { throw new NotImplementedException(); }
		public void AddReferenceVariable(string name, string json) { throw new NotImplementedException(); }
		public string GetHTML(int x, int y, bool a, bool b) { throw new NotImplementedException(); }
	}
}
