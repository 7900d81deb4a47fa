/*
 * Collects style and content settings for a grid of cells, then renders them as an optional CSS
 * style block, an HTML table and an optional script. Each setter writes into one of four setting
 * levels chosen by Level: all cells, a column, a row, or one cell; keys starting with '@' carry
 * non-CSS data such as width, height, value, class and input type. Merged ranges, pictures,
 * stylesheet rules and reference variables are stored separately and only read when GetHTML runs.
 * GetHTML lays out columns, sections and rows, and WriteCell merges the four levels for each cell,
 * narrowest last. No setter reads its zone or index argument.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Web;

namespace JalvoRia.Html
{
	/// <summary>
	/// Builds an HTML table with its style block, cell by cell. Settings are kept per level: every
	/// cell (SelectMethod.All), a column (DataRow, x), a row (DataColumn, y) and one cell (Format);
	/// a cell takes them in that order, the narrower level winning. zone and index pick the part
	/// of the table: only TableZone.All with index 0 exists. Keys starting with '@' are not CSS.
	/// </summary>
	public class TableCreator
	{
		/// <summary>
		/// Used unencoded as the "#id" prefix of every CSS selector in the style block, and
		/// attribute-encoded as the table's id.
		/// </summary>
		private string tableId;
		private int columns;
		private int rows;
		/// <summary>
		/// Rows below headerRows go into thead and rows from rows - footerRows on go into tfoot;
		/// both kinds are written as th cells.
		/// </summary>
		private int headerRows;
		private int footerRows;
		/// <summary>
		/// Header and footer columns only change the cell tag to th; they get no section of their
		/// own.
		/// </summary>
		private int headerColumns;
		private int footerColumns;
		private Dictionary<string, string> all = new Dictionary<string, string>();
		/// <summary>
		/// Column level keyed by x, filled through SelectMethod.DataRow.
		/// </summary>
		private Dictionary<int, Dictionary<string, string>> cols = new Dictionary<int, Dictionary<string, string>>();
		private Dictionary<int, Dictionary<string, string>> rowLevel = new Dictionary<int, Dictionary<string, string>>();
		private Dictionary<Point, Dictionary<string, string>> cells = new Dictionary<Point, Dictionary<string, string>>();
		/// <summary>
		/// SetStyle with SelectMethod.All writes here instead of into all, so the value styles the
		/// table element and not each cell.
		/// </summary>
		private Dictionary<string, string> tableStyle = new Dictionary<string, string>();
		/// <summary>
		/// Kept free of overlaps by ConbineCell, so each cell belongs to at most one range.
		/// </summary>
		private List<Rectangle> merges = new List<Rectangle>();
		/// <summary>
		/// Records the order in which selectors were first added, so rules are written in that
		/// order.
		/// </summary>
		private List<string> selectors = new List<string>();
		private Dictionary<string, Dictionary<string, string>> rules = new Dictionary<string, Dictionary<string, string>>();
		private List<KeyValuePair<Point, string>> images = new List<KeyValuePair<Point, string>>();
		/// <summary>
		/// Script lines built by AddReferenceVariable, written after the table.
		/// </summary>
		private StringBuilder variables = new StringBuilder();

		/// <summary>
		/// columns and rows include the header and footer rows and columns, which are written as
		/// th cells (header and footer rows in thead and tfoot).
		/// </summary>
		public TableCreator(string tableId, int columns, int rows, int headerRows, int footerRows, int headerColumns, int footerColumns)
		{
			this.tableId = tableId;
			this.columns = columns;
			this.rows = rows;
			this.headerRows = headerRows;
			this.footerRows = footerRows;
			this.headerColumns = headerColumns;
			this.footerColumns = footerColumns;
		}

		/// <summary>
		/// Returns the live dictionary of the chosen level, creating it on first use so that writes
		/// persist; any other method value selects all.
		/// </summary>
		private Dictionary<string, string> Level(SelectMethod method, int x, int y)
		{
			switch (method)
			{
				case SelectMethod.DataRow:
					return Get(this.cols, x);
				case SelectMethod.DataColumn:
					return Get(this.rowLevel, y);
				case SelectMethod.Format:
					return Get(this.cells, new Point(x, y));
			}
			return this.all;
		}

		private static Dictionary<string, string> Get<T>(Dictionary<T, Dictionary<string, string>> map, T key)
		{
			Dictionary<string, string> d;
			if (!map.TryGetValue(key, out d))
			{
				d = new Dictionary<string, string>();
				map.Add(key, d);
			}
			return d;
		}

		/// <summary>
		/// Read-only counterpart of Get: a missing key yields a fresh empty dictionary that is not
		/// stored, so rendering never grows the maps.
		/// </summary>
		private static Dictionary<string, string> Peek<T>(Dictionary<T, Dictionary<string, string>> map, T key)
		{
			Dictionary<string, string> d;
			return map.TryGetValue(key, out d) ? d : new Dictionary<string, string>();
		}

		private void Set(SelectMethod method, int x, int y, string key, string value)
		{
			Level(method, x, y)[key] = value;
		}

		/// <summary>
		/// Removes the key from this level only; a value on a wider level still reaches the cell.
		/// </summary>
		private void Delete(SelectMethod method, int x, int y, string key)
		{
			Level(method, x, y).Remove(key);
		}

		/// <summary>
		/// For example ("1px", "#000", Dashed) gives "1px dashed #000"; None gives "none" and
		/// ignores width and color.
		/// </summary>
		private static string Border(string width, string color, BorderStyle style)
		{
			return style == BorderStyle.None ? "none" : width + " " + style.ToString().ToLower() + " " + color;
		}

		public void SetColWidth(SelectMethod method, TableZone zone, int index, int x, int y, string width)
		{
			Set(method, x, y, "@width", width);
		}

		/// <summary>
		/// Read back only from the row level or all, and written as the tr height.
		/// </summary>
		public void SetRowHeight(SelectMethod method, TableZone zone, int index, int x, int y, string height)
		{
			Set(method, x, y, "@height", height);
		}

		public void SetBorder(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style)
		{
			// Each side is a separate key so that one side can later be removed with
			// DeleteBorderTop and the others.
			foreach (string side in new[] { "top", "bottom", "left", "right" })
			{
				Set(method, x, y, "border-" + side, Border(width, color, style));
			}
		}

		public void SetBorderTop(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style)
		{
			Set(method, x, y, "border-top", Border(width, color, style));
		}

		public void SetBorderBottom(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style)
		{
			Set(method, x, y, "border-bottom", Border(width, color, style));
		}

		public void SetBorderLeft(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style)
		{
			Set(method, x, y, "border-left", Border(width, color, style));
		}

		public void SetBorderRight(SelectMethod method, TableZone zone, int index, int x, int y, string width, string color, BorderStyle style)
		{
			Set(method, x, y, "border-right", Border(width, color, style));
		}

		public void DeleteBorderTop(SelectMethod method, TableZone zone, int index, int x, int y)
		{
			Delete(method, x, y, "border-top");
		}

		public void DeleteBorderBottom(SelectMethod method, TableZone zone, int index, int x, int y)
		{
			Delete(method, x, y, "border-bottom");
		}

		public void DeleteBorderLeft(SelectMethod method, TableZone zone, int index, int x, int y)
		{
			Delete(method, x, y, "border-left");
		}

		public void DeleteBorderRight(SelectMethod method, TableZone zone, int index, int x, int y)
		{
			Delete(method, x, y, "border-right");
		}

		/// <summary>
		/// lineHeight and family may be null to leave them unset.
		/// </summary>
		public void SetFont(SelectMethod method, TableZone zone, int index, int x, int y, FontStyle style, FontVariant variant, FontWeight weight, string size, string lineHeight, string family)
		{
			// Enum names are lowercased into CSS keywords, for example FontWeight.Bold becomes
			// "bold".
			Set(method, x, y, "font-style", style.ToString().ToLower());
			Set(method, x, y, "font-variant", variant.ToString().ToLower());
			Set(method, x, y, "font-weight", weight.ToString().ToLower());
			Set(method, x, y, "font-size", size);
			if (lineHeight != null)
			{
				Set(method, x, y, "line-height", lineHeight);
			}
			if (family != null)
			{
				// Single quotes are stripped so the name cannot end the quoted value early;
				// "Ar'ial" becomes "'Arial',sans-serif".
				Set(method, x, y, "font-family", "'" + family.Replace("'", "") + "',sans-serif");
			}
		}

		public void SetColor(SelectMethod method, TableZone zone, int index, int x, int y, string color)
		{
			Set(method, x, y, "color", color);
		}

		public void SetBackGroundColor(SelectMethod method, TableZone zone, int index, int x, int y, string color)
		{
			Set(method, x, y, "background-color", color);
		}

		/// <summary>
		/// Removes the background colour set on the selection, whatever colour it was; color is not
		/// needed.
		/// </summary>
		public void DeleteBackGroundColor(SelectMethod method, TableZone zone, int index, int x, int y, string color)
		{
			Delete(method, x, y, "background-color");
		}

		public void SetTextAlign(SelectMethod method, TableZone zone, int index, int x, int y, TextAlign align)
		{
			Set(method, x, y, "text-align", align.ToString().ToLower());
		}

		public void SetVerticalAlign(SelectMethod method, TableZone zone, int index, int x, int y, VerticalAlign align)
		{
			Set(method, x, y, "vertical-align", align.ToString().ToLower());
		}

		/// <summary>
		/// value is HTML (already encoded by the caller).
		/// </summary>
		public void SetCellValue(SelectMethod method, TableZone zone, int index, int x, int y, string value)
		{
			// A plain cell writes this value as raw markup; an input cell decodes it with Plain
			// first.
			Set(method, x, y, "@value", value);
		}

		/// <summary>
		/// Any CSS property. With SelectMethod.All it styles the table element itself (its margin).
		/// </summary>
		public void SetStyle(SelectMethod method, TableZone zone, int index, int x, int y, string property, string value, bool important)
		{
			(method == SelectMethod.All ? this.tableStyle : Level(method, x, y))[property] = value + (important ? " !important" : "");
		}

		/// <summary>
		/// add appends the class to those of the selection; otherwise it replaces them.
		/// </summary>
		public void SetClass(SelectMethod method, TableZone zone, int index, int x, int y, string className, bool add)
		{
			// Without add, or when the level has no classes yet, the class list becomes just
			// className.
			Dictionary<string, string> level = Level(method, x, y);
			string classes;
			level["@class"] = add && level.TryGetValue("@class", out classes) ? classes + " " + className : className;
		}

		/// <summary>
		/// Removes the class as often as SetClass added it when all is set, else once.
		/// </summary>
		public void DeleteClass(SelectMethod method, TableZone zone, int index, int x, int y, string className, bool all)
		{
			Dictionary<string, string> level = Level(method, x, y);
			string classes;
			if (level.TryGetValue("@class", out classes))
			{
				// Splits on single spaces; Remove drops only the first match, so "a b a" becomes
				// "b a" without all and "b" with it.
				List<string> list = new List<string>(classes.Split(' '));
				do
				{
					list.Remove(className);
				}
				while (all && list.Contains(className));
				// The list is always written back, even when className was not present.
				level["@class"] = string.Join(" ", list.ToArray());
			}
		}

		/// <summary>
		/// A type other than None makes the cell an input cell.
		/// </summary>
		public void SetValueType(SelectMethod method, TableZone zone, int index, int x, int y, ValueType valueType)
		{
			// Stored as the enum name, such as "Numeric"; WriteCell compares it with ToString and
			// lowercases it for data-type.
			Set(method, x, y, "@type", valueType.ToString());
		}

		/// <summary>
		/// Where the selection has valueType (set on it or taken from a wider level), it becomes
		/// plain again.
		/// </summary>
		public void DeleteValueType(SelectMethod method, TableZone zone, int index, int x, int y, ValueType valueType)
		{
			Dictionary<string, string> level = Level(method, x, y);
			string type;
			// Checks this level's own type and then all; column and row levels are not consulted.
			if ((level.TryGetValue("@type", out type) || this.all.TryGetValue("@type", out type)) && type == valueType.ToString())
			{
				// Writes None rather than removing the key, so that this level overrides a type
				// inherited from a wider level.
				level["@type"] = ValueType.None.ToString();
			}
		}

		/// <summary>
		/// The format of an input cell: a number format, a date format, or a list's ';'-separated items.
		/// </summary>
		public void SetFormat(SelectMethod method, TableZone zone, int index, int x, int y, string format)
		{
			// Written as data-format on input cells; for List it is also split into the option
			// items.
			Set(method, x, y, "@format", format);
		}

		public void SetFormula(SelectMethod method, TableZone zone, int index, int x, int y, string formula)
		{
			Set(method, x, y, "@formula", formula);
		}

		public void SetVerify(SelectMethod method, TableZone zone, int index, int x, int y, string verify)
		{
			Set(method, x, y, "@verify", verify);
		}

		/// <summary>
		/// Merges width by height cells from (x, y) into one; a range overlapping an earlier one
		/// throws.
		/// </summary>
		public void ConbineCell(int x, int y, int width, int height)
		{
			// Rectangle.IntersectsWith uses strict comparisons, so ranges that only touch are
			// accepted; for example (0,0,2,2) and (2,0,1,1) do not overlap.
			Rectangle rect = new Rectangle(x, y, width, height);
			foreach (Rectangle merge in this.merges)
			{
				if (merge.IntersectsWith(rect))
				{
					throw new ArgumentException("The range overlaps an earlier merged range.");
				}
			}
			this.merges.Add(rect);
		}

		public void AddStyleSheet(string selector, string property, string value)
		{
			// The first call for a selector records its order; later calls add or overwrite
			// properties under it.
			if (!this.rules.ContainsKey(selector))
			{
				this.selectors.Add(selector);
				this.rules.Add(selector, new Dictionary<string, string>());
			}
			this.rules[selector][property] = value;
		}

		/// <summary>
		/// Puts a picture at offsetX, offsetY pixels inside cell (x, y); width and height in pixels.
		/// </summary>
		public void AddImage(int x, int y, int offsetX, int offsetY, string width, string height, string source, string id)
		{
			// Offsets are pixel integers inside the cell; WriteCell attaches the picture to
			// whichever merged range contains (x, y).
			this.images.Add(new KeyValuePair<Point, string>(new Point(x, y), string.Format("<img id=\"{0}\" src=\"{1}\" style=\"position:absolute;z-index:1;left:{2}px;top:{3}px;width:{4}px;height:{5}px\" />",
				HttpUtility.HtmlAttributeEncode(id), HttpUtility.HtmlAttributeEncode(source), offsetX, offsetY, HttpUtility.HtmlAttributeEncode(width), HttpUtility.HtmlAttributeEncode(height))));
		}

		/// <summary>
		/// Defines refSheets[name] = json for the page script.
		/// </summary>
		public void AddReferenceVariable(string name, string json)
		{
			// The name is JSON-quoted, but json is inserted as given, so it must already be a
			// valid script expression, for example JsonValue.GetJsonValue output.
			this.variables.Append("refSheets[" + HttpUtility.JavaScriptStringEncode(name, true) + "] = " + json + ";\n");
		}

		/// <summary>
		/// Skips '@' keys. With except given, also skips properties whose value equals the one in
		/// except, so a cell repeating all's colour gets no inline copy.
		/// </summary>
		private static string Css(Dictionary<string, string> props, Dictionary<string, string> except)
		{
			StringBuilder sb = new StringBuilder();
			string value;
			foreach (KeyValuePair<string, string> p in props)
			{
				if (!p.Key.StartsWith("@") && !(except != null && except.TryGetValue(p.Key, out value) && value == p.Value))
				{
					sb.Append(p.Key + ":" + p.Value + ";");
				}
			}
			return sb.ToString();
		}

		private static string Plain(string html)
		{
			// Only the uppercase "<BR>" becomes a newline. For example "a&amp;b<BR>c&nbsp;d"
			// becomes "a&b", a newline, and "c d".
			return HttpUtility.HtmlDecode((html ?? "").Replace("<BR>", "\n")).Replace('\u00A0', ' ');
		}

		private static string Attr(string name, Dictionary<string, string> d, string key)
		{
			string value;
			// An absent key gives an empty string, so the attribute is left out.
			return d.TryGetValue(key, out value) ? " " + name + "=\"" + HttpUtility.HtmlAttributeEncode(Plain(value)) + "\"" : "";
		}

		/// <summary>
		/// The style block (when withStyle) and the table, with its pictures and reference
		/// variables; absolute places the table at left, top.
		/// </summary>
		public string GetHTML(int left, int top, bool absolute, bool withStyle)
		{
			StringBuilder sb = new StringBuilder();
			string id = "#" + this.tableId;
			// Works on a copy so repeated calls do not add position or width to tableStyle; the
			// two layout values then override any SetStyle value.
			Dictionary<string, string> table = new Dictionary<string, string>(this.tableStyle);
			table["border-collapse"] = "collapse";
			table["table-layout"] = "fixed";
			if (absolute)
			{
				table["position"] = "absolute";
				table["left"] = left + "px";
				table["top"] = top + "px";
			}
			string[] widths = new string[this.columns];
			int totalWidth = 0;
			for (int x = 0; x < this.columns; x++)
			{
				// A column's width comes from its own level, else from all, else stays null.
				if (!Peek(this.cols, x).TryGetValue("@width", out widths[x]))
				{
					this.all.TryGetValue("@width", out widths[x]);
				}
				int w;
				// totalWidth turns to -1 and stays there once any width is missing or is not a
				// whole "px" value. For example "80px" and "120px" give 200px; one "10em" gives no
				// table width.
				totalWidth = totalWidth >= 0 && widths[x] != null && widths[x].EndsWith("px") && int.TryParse(widths[x].Substring(0, widths[x].Length - 2), out w) ? totalWidth + w : -1;
			}
			if (totalWidth >= 0)
			{
				table["width"] = totalWidth + "px";
			}
			if (withStyle)
			{
				sb.Append("<style type=\"text/css\">\n");
				// The all level's CSS goes into the shared td/th rule, so WriteCell can leave
				// equal values out of each cell.
				sb.Append(id + " td," + id + " th{white-space:nowrap;padding:0 2px;" + Css(this.all, null) + "}\n");
				sb.Append(id + " input," + id + " textarea," + id + " select{width:100%;height:100%;box-sizing:border-box;margin:0;padding:0;border:0;font:inherit;color:inherit;text-align:inherit;background:transparent}\n");
				foreach (string selector in this.selectors)
				{
					sb.Append(selector + "{" + Css(this.rules[selector], null) + "}\n");
				}
				sb.Append("</style>\n");
			}
			sb.Append("<table id=\"" + HttpUtility.HtmlAttributeEncode(this.tableId) + "\" style=\"" + HttpUtility.HtmlAttributeEncode(Css(table, null)) + "\">\n<colgroup>");
			foreach (string width in widths)
			{
				// A "0px" column is also hidden with visibility:collapse.
				sb.Append(width == null ? "<col />" : "<col style=\"width:" + width + (width == "0px" ? ";visibility:collapse" : "") + "\" />");
			}
			sb.Append("</colgroup>\n");

			// the merged range each cell lies in; empty for a cell of its own
			Rectangle[,] owner = new Rectangle[this.columns, this.rows];
			// Ranges are clipped to the table bounds; cells outside every range keep the empty
			// default Rectangle.
			foreach (Rectangle m in this.merges)
			{
				for (int y = m.Y; y < m.Bottom && y < this.rows; y++)
				{
					for (int x = m.X; x < m.Right && x < this.columns; x++)
					{
						owner[x, y] = m;
					}
				}
			}
			string section = null;
			for (int y = 0; y < this.rows; y++)
			{
				// The header test comes first, so a row in both ranges goes to thead. With rows 4,
				// headerRows 1 and footerRows 1: thead holds row 0, tbody rows 1 and 2, and tfoot
				// row 3.
				string rowSection = y < this.headerRows ? "thead" : y >= this.rows - this.footerRows ? "tfoot" : "tbody";
				if (rowSection != section)
				{
					// Closes the previous section only when the section changes.
					sb.Append((section == null ? "" : "</" + section + ">\n") + "<" + rowSection + ">\n");
					section = rowSection;
				}
				Dictionary<string, string> row = Peek(this.rowLevel, y);
				Dictionary<string, string> tr = new Dictionary<string, string>();
				string value;
				if (row.TryGetValue("@height", out value) || this.all.TryGetValue("@height", out value))
				{
					tr["height"] = value;
				}
				// Only the row level's display reaches the tr, which lets a row be hidden.
				if (row.TryGetValue("display", out value))
				{
					tr["display"] = value;
				}
				sb.Append(tr.Count == 0 ? "<tr>" : "<tr style=\"" + Css(tr, null) + "\">");
				for (int x = 0; x < this.columns; x++)
				{
					Rectangle span = owner[x, y].IsEmpty ? new Rectangle(x, y, 1, 1) : owner[x, y];
					// Cells covered by a merge but not at its top-left corner are skipped; the
					// corner cell carries the colspan and rowspan.
					if (span.Location != new Point(x, y))
					{
						continue;
					}
					WriteCell(sb, x, y, span, row, withStyle);
				}
				sb.Append("</tr>\n");
			}
			if (section != null)
			{
				sb.Append("</" + section + ">\n");
			}
			sb.Append("</table>\n");
			if (this.variables.Length > 0)
			{
				sb.Append("<script type=\"text/javascript\">\nvar refSheets = window.refSheets || {};\n" + this.variables + "</script>\n");
			}
			return sb.ToString();
		}

		private void WriteCell(StringBuilder sb, int x, int y, Rectangle span, Dictionary<string, string> row, bool withStyle)
		{
			Dictionary<string, string> cell = new Dictionary<string, string>();
			string classes = "";
			// Later levels overwrite earlier keys: cell over row over column over all. Classes are
			// not overwritten but concatenated across all levels.
			foreach (Dictionary<string, string> level in new[] { this.all, Peek(this.cols, x), row, Peek(this.cells, new Point(x, y)) })
			{
				foreach (KeyValuePair<string, string> p in level)
				{
					// The row's display and @height were already written on the tr.
					if (level != row || p.Key != "display" && p.Key != "@height")
					{
						cell[p.Key] = p.Value;
					}
				}
				string c;
				if (level.TryGetValue("@class", out c))
				{
					classes += " " + c;
				}
			}
			StringBuilder content = new StringBuilder();
			foreach (KeyValuePair<Point, string> image in this.images)
			{
				// Any picture whose cell lies in the span is placed here; position:relative lets
				// its absolute offsets count from this cell.
				if (span.Contains(image.Key))
				{
					cell["position"] = "relative";
					content.Append(image.Value);
				}
			}
			string type;
			string value;
			cell.TryGetValue("@value", out value);
			// A missing type or None gives a plain cell whose @value is written raw, or nothing if
			// it is unset.
			if (cell.TryGetValue("@type", out type) && type != ValueType.None.ToString())
			{
				string data = " data-type=\"" + type.ToLower() + "\"" + Attr("data-format", cell, "@format") + Attr("data-formula", cell, "@formula") + Attr("data-verify", cell, "@verify");
				string text = Plain(value);
				if (type == ValueType.MultiLineFormula.ToString())
				{
					content.Append("<textarea" + data + ">" + HttpUtility.HtmlEncode(text) + "</textarea>");
				}
				else if (type == ValueType.List.ToString())
				{
					string format;
					cell.TryGetValue("@format", out format);
					// Items are the @format text split on ';' with empty entries removed; a
					// current value not among them is put first so that it still shows as
					// selected.
					List<string> items = new List<string>(Plain(format).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
					if (text.Length > 0 && !items.Contains(text))
					{
						items.Insert(0, text);
					}
					content.Append("<select" + data + ">");
					foreach (string item in items)
					{
						content.Append("<option" + (item == text ? " selected=\"selected\"" : "") + ">" + HttpUtility.HtmlEncode(item) + "</option>");
					}
					content.Append("</select>");
				}
				else
				{
					// Text, Numeric, Date and Formula types all become a single-line text input
					// and differ only in data-type.
					content.Append("<input type=\"text\" value=\"" + HttpUtility.HtmlAttributeEncode(text) + "\"" + data + " />");
				}
			}
			else
			{
				content.Append(value);
			}
			// Header and footer rows and columns are written as th, all other cells as td.
			string tag = y < this.headerRows || y >= this.rows - this.footerRows || x < this.headerColumns || x >= this.columns - this.footerColumns ? "th" : "td";
			// When a style block is written, values equal to all's are dropped from the inline
			// style because the td/th rule already sets them.
			string style = Css(cell, withStyle ? this.all : null);
			List<string> classList = new List<string>();
			// Removes duplicate class names across levels, keeping the order in which they first
			// appear.
			foreach (string c in classes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!classList.Contains(c))
				{
					classList.Add(c);
				}
			}
			// colspan and rowspan appear only when they are greater than 1.
			sb.Append("<" + tag + (span.Width > 1 ? " colspan=\"" + span.Width + "\"" : "") + (span.Height > 1 ? " rowspan=\"" + span.Height + "\"" : "")
				+ (classList.Count > 0 ? " class=\"" + HttpUtility.HtmlAttributeEncode(string.Join(" ", classList.ToArray())) + "\"" : "")
				+ (style.Length > 0 ? " style=\"" + HttpUtility.HtmlAttributeEncode(style) + "\"" : "") + ">" + content + "</" + tag + ">");
		}
	}
}
