using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using JalvoRia.Html;
using Xunit;
using BorderStyle = JalvoRia.Html.BorderStyle;
using ValueType = JalvoRia.Html.ValueType;

namespace JalvoRia.ExcelCreator.Tests
{
	public class HtmlTests
	{
		[Fact]
		public void TableMergesAndThrowsOnOverlap()
		{
			TableCreator table = new TableCreator("t", 3, 3, 0, 0, 0, 0);
			table.ConbineCell(0, 0, 2, 2);
			Assert.Throws<ArgumentException>(() => table.ConbineCell(1, 1, 2, 1));
			table.ConbineCell(2, 0, 1, 3);
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 0, 0, "m");
			string html = table.GetHTML(0, 0, false, true);
			Assert.Contains("<td colspan=\"2\" rowspan=\"2\">m</td><td rowspan=\"3\"></td>", html);
			// Row 1 is all covered; row 2 holds the two cells left of the tall merge.
			Assert.Equal(4, Regex.Matches(html, "<td").Count);
		}

		[Fact]
		public void TableDeleteUndoesSet()
		{
			TableCreator table = new TableCreator("t", 2, 1, 0, 0, 0, 0);
			table.SetBorder(SelectMethod.All, TableZone.All, 0, 0, 0, "1px", "#000000", BorderStyle.Solid);
			table.SetClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "a", true);
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 0, 0, "v");
			string before = table.GetHTML(0, 0, false, true);
			table.SetBorderTop(SelectMethod.Format, TableZone.All, 0, 0, 0, "2px", "#FF0000", BorderStyle.Dashed);
			table.SetBackGroundColor(SelectMethod.Format, TableZone.All, 0, 0, 0, "#00FF00");
			table.SetClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "a", true);
			table.SetClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "b", true);
			table.SetValueType(SelectMethod.Format, TableZone.All, 0, 0, 0, ValueType.Text);
			string set = table.GetHTML(0, 0, false, true);
			Assert.Contains("class=\"a b\" style=\"border-top:2px dashed #FF0000;background-color:#00FF00;\"><input type=\"text\" value=\"v\"", set);
			table.DeleteBorderTop(SelectMethod.Format, TableZone.All, 0, 0, 0);
			table.DeleteBackGroundColor(SelectMethod.Format, TableZone.All, 0, 0, 0, "#000000");
			table.DeleteClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "a", false);
			table.DeleteClass(SelectMethod.Format, TableZone.All, 0, 0, 0, "b", true);
			table.DeleteValueType(SelectMethod.Format, TableZone.All, 0, 0, 0, ValueType.Text);
			Assert.Equal(before, table.GetHTML(0, 0, false, true));
			// The all-level border is not touched by a cell's Delete.
			Assert.Contains("td,#t th{white-space:nowrap;padding:0 2px;border-top:1px solid #000000;", before);
		}

		[Fact]
		public void TableInputCellsAndReferenceJson()
		{
			TableCreator table = new TableCreator("t", 3, 1, 0, 0, 0, 0);
			table.SetValueType(SelectMethod.All, TableZone.All, 0, 0, 0, ValueType.Formula);
			table.SetValueType(SelectMethod.Format, TableZone.All, 0, 0, 0, ValueType.List);
			table.SetFormat(SelectMethod.Format, TableZone.All, 0, 0, 0, ";Yes;No");
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 0, 0, "No");
			table.SetValueType(SelectMethod.Format, TableZone.All, 0, 1, 0, ValueType.MultiLineFormula);
			table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 1, 0, "a&amp;b<BR>c");
			table.SetFormula(SelectMethod.Format, TableZone.All, 0, 2, 0, "SUM(A1:B1)");
			table.SetVerify(SelectMethod.Format, TableZone.All, 0, 2, 0, "1/10");
			table.AddImage(2, 0, 3, 4, "20", "10", "p.png", "img1");
			table.AddReferenceVariable("Sheet 2", new JsonValue { Rows = new List<List<object>> { new List<object> { "it's \"x\"", 1.5, 2 } } }.GetJsonValue());
			string html = table.GetHTML(0, 0, false, true);
			Assert.Contains("<select data-type=\"list\" data-format=\";Yes;No\"><option>Yes</option><option selected=\"selected\">No</option></select>", html);
			Assert.Contains("<textarea data-type=\"multilineformula\">a&amp;b\nc</textarea>", html);
			Assert.Contains("<td style=\"position:relative;\"><img id=\"img1\" src=\"p.png\" style=\"position:absolute;z-index:1;left:3px;top:4px;width:20px;height:10px\" /><input type=\"text\" value=\"\" data-type=\"formula\" data-formula=\"SUM(A1:B1)\" data-verify=\"1/10\" /></td>", html);
			Assert.Contains("refSheets[\"Sheet 2\"] = [[\"it\\u0027s \\\"x\\\"\",1.5,2]];", html);
		}

		[Fact]
		public void MakeItemSplitsPagesDownThenAcross()
		{
			View view = new View();
			view.Document = new Document("t", StreamMode.UseMemory);
			// A4 portrait less 0.7 + 0.7 inch margins leaves 659 px across, 978 px down.
			ViewData data = new ViewData { paperWidth = 210, paperHeight = 297, scale = 50 };
			data.cellWidth = new int[] { 400, 400, 400 };
			data.cellHeight = new int[] { 20, 20, 20, 20 };
			data.rowBreaks = new int[] { 1 };
			List<PageData> pages = null;
			view.MakeItem(data, 2, ref pages);
			Assert.Equal(new[] { 200, 200, 200 }, data.cellWidth);
			Assert.Equal(new[] { new Rectangle(0, 0, 2, 1), new Rectangle(0, 2, 2, 3) }, data.pageRect);
			Assert.Equal(2, pages.Count);
			Assert.Equal(1, pages[1].pageIndex);
			Assert.Equal(2, pages[1].sheetIndex);

			// At 100 % the columns no longer fit two by two; landscape gives 988 px across.
			data = new ViewData { paperWidth = 210, paperHeight = 297 };
			data.cellWidth = new int[] { 400, 400, 400 };
			data.cellHeight = new int[] { 20, 20 };
			view.MakeItem(data, 3, ref pages);
			Assert.Equal(new[] { new Rectangle(0, 0, 0, 1), new Rectangle(1, 0, 1, 1), new Rectangle(2, 0, 2, 1) }, data.pageRect);
			data = new ViewData { paperWidth = 210, paperHeight = 297, orientation = 1 };
			data.cellWidth = new int[] { 400, 400, 400 };
			data.cellHeight = new int[] { 20, 20 };
			view.MakeItem(data, 4, ref pages);
			Assert.Equal(2, data.pageRectCount);
			Assert.Equal(7, pages.Count);

			// A print-title column takes room on the pages after it only when applied.
			data = new ViewData { paperWidth = 210, paperHeight = 297, printTitleColumns = new Point(0, 0) };
			data.cellWidth = new int[] { 300, 300, 300, 300 };
			data.cellHeight = new int[] { 20 };
			view.MakeItem(data, 5, ref pages);
			Assert.Equal(2, data.pageRectCount);
			view.Document.ApplyPrintTitle = true;
			data.cellWidth = new int[] { 300, 300, 300, 300 };
			view.MakeItem(data, 5, ref pages);
			Assert.Equal(new[] { new Rectangle(0, 0, 1, 0), new Rectangle(2, 0, 2, 0), new Rectangle(3, 0, 3, 0) }, data.pageRect);

			data = new ViewData();
			view.MakeItem(data, 6, ref pages);
			Assert.Equal(0, data.pageRectCount);
		}
	}
}
