using System;
using System.Collections.Generic;

namespace JalvoRia.Html
{
	/// <summary>
	/// A sheet's cell values as JSON rows.
	/// </summary>
	public class JsonValue
	{
		public List<List<object>> Rows;

		public string GetJsonValue() { throw new NotImplementedException(); }
	}
}
