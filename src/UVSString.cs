using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// A string enumerated as UInt32 codes in which a character and a following variation selector
	/// form one code: bits 0-20 hold the character's code point, bits 21-29 the selector's number
	/// n (1-16 for U+FE00-U+FE0F, 17-256 for U+E0100-U+E01EF, as in VS1-VS256), 0 for none.
	/// </summary>
	public class UVSString : IEnumerable<UInt32>
	{
		private readonly List<UInt32> codes = new List<UInt32>();

		public UVSString(string value)
		{
			for (int i = 0; i < value.Length; i++)
			{
				UInt32 code = CodeAt(value, ref i);
				int next = i + 1;
				UInt32 selector = next < value.Length ? SelectorNumber(CodeAt(value, ref next)) : 0;
				if (selector != 0 && SelectorNumber(code) == 0)
				{
					code |= selector << 21;
					i = next;
				}
				this.codes.Add(code);
			}
		}

		/// <summary>
		/// {character, selector code point}; the selector is 0 when the code holds none.
		/// </summary>
		public static UInt32[] GetCodeWithUVS(UInt32 code)
		{
			UInt32 n = code >> 21;
			UInt32 selector = n == 0 ? 0 : n <= 16 ? 0xFE00 + n - 1 : 0xE0100 + n - 17;
			return new UInt32[] { code & 0x1FFFFF, selector };
		}

		/// <summary>
		/// The string of a code point (a lone surrogate as itself), or of a character and its
		/// selector.
		/// </summary>
		public static string ConvertFromUtf32(UInt32 code)
		{
			UInt32[] parts = GetCodeWithUVS(code);
			string text = parts[0] >= 0xD800 && parts[0] <= 0xDFFF ? ((char)parts[0]).ToString() : char.ConvertFromUtf32((int)parts[0]);
			return parts[1] == 0 ? text : text + char.ConvertFromUtf32((int)parts[1]);
		}

		public bool IsContainedUVS()
		{
			return this.codes.Any(c => (c >> 21) != 0);
		}

		public IEnumerator<UInt32> GetEnumerator()
		{
			return this.codes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		/// <summary>
		/// The code point at i; i moves onto the low half of a surrogate pair.
		/// </summary>
		private static UInt32 CodeAt(string value, ref int i)
		{
			if (char.IsHighSurrogate(value[i]) && i + 1 < value.Length && char.IsLowSurrogate(value[i + 1]))
			{
				return (UInt32)char.ConvertToUtf32(value[i], value[++i]);
			}
			return value[i];
		}

		private static UInt32 SelectorNumber(UInt32 code)
		{
			if (code >= 0xFE00 && code <= 0xFE0F)
			{
				return code - 0xFE00 + 1;
			}
			return code >= 0xE0100 && code <= 0xE01EF ? code - 0xE0100 + 17 : 0;
		}
	}
}
