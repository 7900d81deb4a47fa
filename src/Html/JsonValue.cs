using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;

namespace JalvoRia.Html
{
	/// <summary>
	/// A sheet's cell values as JSON rows.
	/// </summary>
	public class JsonValue
	{
		public List<List<object>> Rows;

		/// <summary>
		/// The rows as a JSON array of arrays: strings escaped, numbers as numbers, null as null.
		/// </summary>
		public string GetJsonValue()
		{
			StringBuilder sb = new StringBuilder("[");
			for (int y = 0; y < this.Rows.Count; y++)
			{
				sb.Append(y > 0 ? ",[" : "[");
				for (int x = 0; x < this.Rows[y].Count; x++)
				{
					object value = this.Rows[y][x];
					if (x > 0)
					{
						sb.Append(",");
					}
					if (value == null)
					{
						sb.Append("null");
					}
					else if (value is string)
					{
						sb.Append(HttpUtility.JavaScriptStringEncode((string)value, true));
					}
					else
					{
						sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
					}
				}
				sb.Append("]");
			}
			return sb.Append("]").ToString();
		}
	}
}
