using System;
using System.Collections;
using System.Collections.Generic;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// A string enumerated as UInt32 codes in which a character and a following variation selector
	/// form one code.
	/// </summary>
	public class UVSString : IEnumerable<UInt32>
	{
		public UVSString(string value) { throw new NotImplementedException(); }

		public static UInt32[] GetCodeWithUVS(UInt32 code) { throw new NotImplementedException(); }

		public static string ConvertFromUtf32(UInt32 code) { throw new NotImplementedException(); }

		public bool IsContainedUVS() { throw new NotImplementedException(); }

		public IEnumerator<UInt32> GetEnumerator() { throw new NotImplementedException(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}
