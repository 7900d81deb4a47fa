/*
 * Turns a cell value and an Excel number format into the string Excel would display, and parses
 * header and footer codes into styled text runs. FormatString resolves the format code, splits it
 * into sections, picks one by sign or condition, and tokenizes it. FormatNumber, Plain, Fraction
 * or FormatDate then walks that token list. Only read-only tables are shared, and the header date
 * and time codes read the current clock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Formats values, number-format colours and header and footer strings as Excel does.
	/// </summary>
	public static class Format
	{
		private static readonly CultureInfo invariant = CultureInfo.InvariantCulture;
		/// <summary>
		/// The positions line up with palette indexes 8 to 15, so GetFormatColor adds 8: [Red]
		/// gives 10.
		/// </summary>
		private static readonly string[] colorNames = { "black", "white", "red", "green", "blue", "yellow", "magenta", "cyan" };
		/// <summary>Japanese built-in formats 27-36 and 50-58</summary>
		private static readonly string[] japanese = { "[$-411]ge.m.d", "[$-411]ggge\"年\"m\"月\"d\"日\"", "[$-411]ggge\"年\"m\"月\"d\"日\"", "m/d/yy", "yyyy\"年\"m\"月\"d\"日\"", "h\"時\"mm\"分\"", "h\"時\"mm\"分\"ss\"秒\"", "yyyy\"年\"m\"月\"", "m\"月\"d\"日\"", "[$-411]ge.m.d",
			"[$-411]ge.m.d", "[$-411]ggge\"年\"m\"月\"d\"日\"", "yyyy\"年\"m\"月\"", "m\"月\"d\"日\"", "[$-411]ggge\"年\"m\"月\"d\"日\"", "yyyy\"年\"m\"月\"", "m\"月\"d\"日\"", "[$-411]ge.m.d", "[$-411]ggge\"年\"m\"月\"d\"日\"" };
		/// <summary>Japanese eras: start date, name, letter</summary>
		private static readonly string[] eras = { "20190501令和R", "19890108平成H", "19261225昭和S", "19120730大正T", "18680101明治M" };

		/// <summary>
		/// Formats value as Excel shows it with formatCode (or the built-in format ifmt when
		/// formatCode is empty). A value starting with '\x0001' stands for the number valueOnly;
		/// any other value is text (a leading '\x0002' is dropped). With useMarker the result
		/// starts with '\x0001' for a number or date and '\x0002' for text. formatType gets the
		/// index of the section used, isDate whether that section shows a date or time.
		/// </summary>
		public static string FormatString(string value, double valueOnly, string formatCode, int ifmt, ref int formatType, ref bool isDate, bool useMarker)
		{
			isDate = false;
			if (string.IsNullOrEmpty(value))
			{
				return "";
			}
			List<string> sections = SplitSections(Code(formatCode, ifmt));
			if (value[0] != '\x0001')
			{
				// Text uses the fourth section when there are more than three sections, and the
				// first otherwise: with 0;-0;0;"In: "@ the text x becomes In: x.
				string text = value[0] == '\x0002' ? value.Substring(1) : value;
				formatType = sections.Count > 3 ? 3 : 0;
				List<string> tokens = Tokenize(sections[formatType]);
				// The text is reformatted only when there is a fourth section or an @ placeholder.
				// Then @ becomes the text, literals stay, and all other tokens are dropped.
				if (sections.Count > 3 || tokens.Contains("@"))
				{
					StringBuilder sb = new StringBuilder();
					foreach (string t in tokens)
					{
						sb.Append(t == "@" ? text : t[0] == 'L' ? t.Substring(1) : "");
					}
					text = sb.ToString();
				}
				return (useMarker ? "\x0002" : "") + text;
			}

			double v = valueOnly;
			int count = Math.Min(sections.Count, 3);
			List<string>[] parts = new List<string>[count];
			for (int i = 0; i < count; i++)
			{
				parts[i] = Tokenize(sections[i]);
			}
			string c0 = parts[0].Find(t => t[0] == 'C');
			string c1 = count > 1 ? parts[1].Find(t => t[0] == 'C') : null;
			int index;
			if (c0 != null)
			{
				// With conditions, the first section is used if its test holds. Otherwise the
				// second is used if it exists and has no test or a true one, else the third if
				// present, else the first. For [<0]0;[>100]0.0;0 and 50, both tests fail, so
				// section 2 is used.
				index = Test(c0, v) ? 0 : count > 1 && (c1 == null || Test(c1, v)) ? 1 : count > 2 ? 2 : 0;
			}
			else
			{
				// Without conditions, positive values use section 0, and so does any value when
				// there is only one section. Negative values use section 1. Zero uses section 2
				// only when there are three sections, otherwise section 0.
				index = v > 0 || count == 1 ? 0 : v < 0 ? 1 : count > 2 ? 2 : 0;
			}
			// Section 1 gets the absolute value with no sign, because it draws its own: -5 with
			// 0;(0) gives (5). A negative value in any other section is also made positive but
			// gets a leading minus: -5 with 0 gives -5.
			bool minus = v < 0 && index != 1;
			if (index == 1 || minus)
			{
				v = Math.Abs(v);
			}
			formatType = index;
			List<string> sectionTokens = parts[index];
			string result;
			if (sectionTokens.Exists(t => t[0] == 'D'))
			{
				isDate = true;
				// Values above 2958465 show as ######## instead of a date.
				result = v < 0 || v > 2958465 ? "########" : FormatDate(sectionTokens, v);
			}
			else
			{
				result = FormatNumber(sectionTokens, v);
			}
			return (useMarker ? "\x0001" : "") + (minus ? "-" : "") + result;
		}

		/// <summary>
		/// The palette index of a [Black]...[Cyan] or [ColorN] tag in section, 0 when none.
		/// </summary>
		public static int GetFormatColor(string section)
		{
			int start = section.IndexOf('[');
			while (start >= 0)
			{
				int end = section.IndexOf(']', start);
				if (end < 0)
				{
					break;
				}
				string tag = section.Substring(start + 1, end - start - 1).ToLowerInvariant();
				int index = Array.IndexOf(colorNames, tag);
				if (index >= 0)
				{
					return index + 8;
				}
				int n;
				if (tag.StartsWith("color") && int.TryParse(tag.Substring(5), out n))
				{
					// [Color10] gives 17. A tag with a non-numeric suffix is skipped like any
					// other tag.
					return n + 7;
				}
				start = section.IndexOf('[', end);
			}
			return 0;
		}

		/// <summary>
		/// The runs of section 0/1/2 (&amp;L/&amp;C/&amp;R) of a header or footer, one per line,
		/// each with the font codes in force where its text starts (colour as a palette index, 8
		/// when unset; font name null and size 0 when unset). Empty when the section has no text.
		/// </summary>
		public static TextInfo[] FormatHeaderFooterString(string source, int section, int page, int pages, string sheetName)
		{
			List<TextInfo> runs = new List<TextInfo>();
			source = source ?? "";
			// Text before any &L, &C or &R belongs to the centre section (1).
			int current = 1;
			TextInfo state = new TextInfo { fontColor = 8 };
			TextInfo run = null;
			for (int i = 0; i < source.Length; i++)
			{
				char c = source[i];
				string text = null;
				if (c == '\n')
				{
					// A line that ends without text in the requested section still adds an empty
					// run, so blank lines keep their place. Clearing run makes the next text open
					// a new run.
					if (current == section && run == null)
					{
						runs.Add(Copy(state, ""));
					}
					run = null;
					continue;
				}
				if (c != '&' || i + 1 == source.Length)
				{
					text = c == '\r' ? "" : c.ToString();
				}
				else
				{
					char k = source[++i];
					int n = 0;
					switch (char.ToUpperInvariant(k))
					{
						case 'L':
						case 'C':
						case 'R':
							current = "LCR".IndexOf(char.ToUpperInvariant(k));
							state = new TextInfo { fontColor = 8 };
							run = null;
							break;
						case 'P': text = page.ToString(); break;
						case 'N': text = pages.ToString(); break;
						case 'A': text = sheetName; break;
						case 'D': text = DateTime.Now.ToShortDateString(); break;
						case 'T': text = DateTime.Now.ToShortTimeString(); break;
						case '&': text = "&"; break;
						case 'B': state.fontStyle ^= 1; break;
						case 'I': state.fontStyle ^= 2; break;
						case 'S': state.fontStyle ^= 4; break;
						case 'X': state.fontStyle = (state.fontStyle ^ 8) & ~16; break;
						case 'Y': state.fontStyle = (state.fontStyle ^ 16) & ~8; break;
						case 'U': state.fontULine = state.fontULine == 1 ? 0 : 1; break;
						case 'E': state.fontULine = state.fontULine == 2 ? 0 : 2; break;
						case 'K':
							// Up to six following characters are read as RRGGBB hex and consumed.
							// Exactly six valid digits map to the nearest default palette index;
							// anything else gives 8.
							string color = source.Substring(i + 1, Math.Min(6, source.Length - i - 1));
							i += color.Length;
							state.fontColor = color.Length == 6 && int.TryParse(color, NumberStyles.HexNumber, invariant, out n) ? NearestColor(n) : 8;
							break;
						case '"':
							int end = source.IndexOf('"', i + 1);
							if (end < 0)
							{
								end = source.Length;
							}
							// Reads the font name and style up to the closing quote, or to the
							// end. A name of - keeps the current name. The style part sets only
							// bits 1 and 2, so &"Arial,Bold Italic" gives Arial with style 3, and
							// the X and Y bits survive.
							string[] font = source.Substring(i + 1, end - i - 1).Split(',');
							i = end;
							if (font[0] != "-")
							{
								state.fontName = font[0];
							}
							if (font.Length > 1)
							{
								string style = font[1].ToLowerInvariant();
								state.fontStyle = (state.fontStyle & ~3) | (style.Contains("bold") || style.Contains("太字") ? 1 : 0) | (style.Contains("italic") || style.Contains("斜体") ? 2 : 0);
							}
							break;
						default:
							// A digit code reads the whole number as the font size. For &12ab, i
							// stops on a with fontPoint 12, and the step back lets the loop's
							// increment land on a again.
							while (char.IsDigit(k) && i < source.Length && char.IsDigit(source[i]))
							{
								n = n * 10 + source[i++] - '0';
								state.fontPoint = n;
							}
							i -= char.IsDigit(k) ? 1 : 0;
							break;
					}
				}
				// A font code in the middle of a line does not start a new run. Each run keeps a
				// copy of the state from where its text began.
				if (!string.IsNullOrEmpty(text) && current == section)
				{
					if (run == null)
					{
						run = Copy(state, "");
						runs.Add(run);
					}
					run.text += text;
				}
			}
			// If no run has any text, for example when there are only blank lines, the result is
			// empty.
			return runs.Exists(r => r.text.Length > 0) ? runs.ToArray() : new TextInfo[0];
		}

		private static TextInfo Copy(TextInfo state, string text)
		{
			return new TextInfo { fontName = state.fontName, fontPoint = state.fontPoint, fontStyle = state.fontStyle, fontULine = state.fontULine, fontColor = state.fontColor, text = text };
		}

		/// <summary>
		/// The index of the default palette colour nearest to rgb (0xRRGGBB), 8 to 63.
		/// </summary>
		private static int NearestColor(int rgb)
		{
			Dictionary<int, HSSFColor> colors = HSSFColor.GetIndexHash();
			int best = 8;
			int bestDistance = int.MaxValue;
			for (int i = 8; i < 64; i++)
			{
				byte[] t = colors[i].GetTriplet();
				int r = t[0] - (rgb >> 16 & 0xFF), g = t[1] - (rgb >> 8 & 0xFF), b = t[2] - (rgb & 0xFF);
				if (r * r + g * g + b * b < bestDistance)
				{
					bestDistance = r * r + g * g + b * b;
					best = i;
				}
			}
			return best;
		}

		/// <summary>
		/// formatCode, or when it is empty or a placeholder the built-in format ifmt, including
		/// the Japanese date formats 27-36 and 50-58 that files leave out; General when unknown.
		/// </summary>
		internal static string Code(string formatCode, int ifmt)
		{
			if (!string.IsNullOrEmpty(formatCode) && !formatCode.StartsWith("reserved"))
			{
				return formatCode;
			}
			// Maps 27-36 to entries 0-9 and 50-58 to entries 10-18: ifmt 30 gives m/d/yy.
			int j = ifmt >= 27 && ifmt <= 36 ? ifmt - 27 : ifmt >= 50 && ifmt <= 58 ? ifmt - 40 : -1;
			return j >= 0 ? japanese[j] : BuiltinFormats.GetBuiltinFormat((short)ifmt) ?? "General";
		}

		/// <summary>
		/// Splits a format code at the semicolons that are not quoted or escaped.
		/// </summary>
		internal static List<string> SplitSections(string format)
		{
			List<string> sections = new List<string>();
			int start = 0;
			bool quoted = false;
			for (int i = 0; i < format.Length; i++)
			{
				char c = format[i];
				if (c == '"')
				{
					quoted = !quoted;
				}
				else if (!quoted && (c == '\\' || c == '_' || c == '*'))
				{
					i++;
				}
				else if (!quoted && c == ';')
				{
					sections.Add(format.Substring(start, i - start));
					start = i + 1;
				}
			}
			// A last section is always added: 0;; yields "0", "" and "", and an empty code yields
			// one empty section.
			sections.Add(format.Substring(Math.Min(start, format.Length)));
			return sections;
		}

		/// <summary>
		/// Splits a section into tokens; the first character is the kind: 'L' literal text, 'D' a
		/// date or time part, 'C' a condition, 'E' an exponent, 'G' General, else the format
		/// character itself (0 # ? . , % / @).
		/// </summary>
		private static List<string> Tokenize(string s)
		{
			List<string> tokens = new List<string>();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				char l = char.ToLowerInvariant(c);
				if (c == '"')
				{
					int end = s.IndexOf('"', i + 1);
					end = end < 0 ? s.Length : end;
					tokens.Add("L" + s.Substring(i + 1, end - i - 1));
					i = end;
				}
				else if (c == '\\' || c == '_' || c == '*')
				{
					// Backslash makes the next character literal and underscore gives one space;
					// asterisk drops its fill character.
					if (++i < s.Length && c != '*')
					{
						tokens.Add(c == '_' ? "L " : "L" + s[i]);
					}
				}
				else if (c == '[')
				{
					int end = s.IndexOf(']', i);
					end = end < 0 ? s.Length : end;
					string tag = s.Substring(i + 1, end - i - 1).ToLowerInvariant();
					if (tag.StartsWith("$"))
					{
						int dash = tag.IndexOf('-');
						// Currency text runs up to the dash, so [$€-407] yields the literal €.
						tokens.Add("L" + s.Substring(i + 2, (dash < 0 ? tag.Length : dash) - 1));
					}
					else if (tag.Length > 0 && "<>=".IndexOf(tag[0]) >= 0)
					{
						tokens.Add("C" + tag);
					}
					else if (tag.Length > 0 && "hms".IndexOf(tag[0]) >= 0 && tag.Trim(tag[0]).Length == 0)
					{
						// Elapsed-time tags such as [h] or [mm] become D[h and D[mm. Other bracket
						// tags, such as colours, are dropped.
						tokens.Add("D[" + tag);
					}
					i = end;
				}
				else if (string.Compare(s, i, "General", 0, 7, true) == 0)
				{
					tokens.Add("G");
					i += 6;
				}
				else if (string.Compare(s, i, "AM/PM", 0, 5, true) == 0 || string.Compare(s, i, "A/P", 0, 3, true) == 0)
				{
					int length = s[i + 1] == '/' ? 3 : 5;
					tokens.Add("D" + s.Substring(i, length));
					i += length - 1;
				}
				else if (l == 'e' && i + 1 < s.Length && (s[i + 1] == '+' || s[i + 1] == '-'))
				{
					// This test comes before the date letters, so e followed by a sign is an
					// exponent while a bare e is a year token.
					tokens.Add("E" + s[++i]);
				}
				else if ("ymdhsge".IndexOf(l) >= 0)
				{
					int j = i;
					while (j < s.Length && char.ToLowerInvariant(s[j]) == l)
					{
						j++;
					}
					// A run of one letter in any case becomes one lowercase token: MM gives Dmm.
					// FormatDate later decides whether m means month or minute.
					tokens.Add("D" + new string(l, j - i));
					i = j - 1;
				}
				else if ("0#?.,%/@".IndexOf(c) >= 0)
				{
					tokens.Add(c.ToString());
				}
				else
				{
					tokens.Add("L" + c);
				}
			}
			return tokens;
		}

		private static bool Test(string condition, double v)
		{
			// The operator is two characters when the third character is = or >, as in <=, >= and
			// <>; <> falls to the default not-equal case. An unparsable number leaves n at 0.
			int length = condition.Length > 2 && "=>".IndexOf(condition[2]) >= 0 ? 2 : 1;
			string op = condition.Substring(1, length);
			double n;
			double.TryParse(condition.Substring(1 + length), NumberStyles.Float, invariant, out n);
			switch (op)
			{
				case "<": return v < n;
				case ">": return v > n;
				case "=": return v == n;
				case "<=": return v <= n;
				case ">=": return v >= n;
				default: return v != n;
			}
		}

		private static string Literal(string token)
		{
			return token[0] == 'L' ? token.Substring(1) : token;
		}

		private static bool IsDigit(string token)
		{
			return token == "0" || token == "#" || token == "?";
		}

		/// <summary>
		/// Excel's General format: up to 11 characters, scientific for very large or small values.
		/// </summary>
		private static string General(double v)
		{
			double a = Math.Abs(v);
			string s;
			// Scientific form is used from 1e11 up, or below 1e-4 when nine decimals cannot hold
			// the value: 123456789012 gives 1.23457E+11.
			if (a >= 1e11 || a > 0 && a < 1e-4 && Math.Round(a, 9) != a)
			{
				s = a.ToString("0.#####E+00", invariant);
			}
			else
			{
				int digits = a >= 1 ? (int)Math.Floor(Math.Log10(a)) + 1 : 1;
				// Integer digits plus decimals make ten places, so 1234.56789012 gives 1234.56789
				// and 2/3 gives 0.666666667.
				s = Math.Round(a, Math.Max(0, 10 - digits)).ToString("0.##########", invariant);
			}
			return (v < 0 ? "-" : "") + s;
		}

		private static string FormatNumber(List<string> t, double v)
		{
			StringBuilder sb = new StringBuilder();
			// Without digit placeholders, General or @ shows the General form and only literals
			// and % remain; % does not scale here.
			if (!t.Exists(IsDigit))
			{
				foreach (string token in t)
				{
					sb.Append(token == "G" || token == "@" ? General(v) : token[0] == 'L' || token == "%" ? Literal(token) : "");
				}
				return sb.ToString();
			}
			foreach (string token in t)
			{
				v *= token == "%" ? 100 : 1;
			}
			int e = t.FindIndex(x => x[0] == 'E');
			int slash = t.FindIndex(x => x == "/");
			// A fraction needs a placeholder before the slash, and after it either a placeholder
			// or a literal digit, as in ?/8.
			if (slash > 0 && IsDigit(t[slash - 1]) && slash + 1 < t.Count && (IsDigit(t[slash + 1]) || char.IsDigit(t[slash + 1][t[slash + 1].Length - 1])))
			{
				return Fraction(t, slash, v);
			}
			if (e < 0)
			{
				return Plain(t, 0, t.Count, v);
			}
			int intDigits = 0;
			int point = t.IndexOf(".");
			for (int i = 0; i < (point >= 0 && point < e ? point : e); i++)
			{
				intDigits += IsDigit(t[i]) ? 1 : 0;
			}
			intDigits = Math.Max(1, intDigits);
			int decimals = 0;
			for (int i = point + 1; point >= 0 && i < e; i++)
			{
				decimals += IsDigit(t[i]) ? 1 : 0;
			}
			int exp = v == 0 ? 0 : (int)Math.Floor(Math.Log10(v));
			// The exponent becomes a multiple of the integer placeholder count. For 12345 with
			// ##0.0E+0, intDigits is 3, the exponent 4 drops to 3, and the result is 12.3E+3.
			exp -= ((exp % intDigits) + intDigits) % intDigits;
			// When the mantissa rounds up to 10^intDigits, the exponent grows: 9.96 with 0.0E+00
			// gives 1.0E+01.
			if (Math.Round(v / Math.Pow(10, exp), decimals) >= Math.Pow(10, intDigits))
			{
				exp += intDigits;
			}
			sb.Append(Plain(t, 0, e, v / Math.Pow(10, exp)));
			// The case of E is kept, and a plus sign appears only for E+ with a non-negative
			// exponent. Exponent digits pad to the count of 0 placeholders after E.
			sb.Append(t[e][0]).Append(exp < 0 ? "-" : t[e][1] == '+' ? "+" : "");
			int expDigits = 0;
			for (int i = e + 1; i < t.Count; i++)
			{
				expDigits += t[i] == "0" ? 1 : 0;
			}
			sb.Append(Math.Abs(exp).ToString(new string('0', Math.Max(1, expDigits))));
			for (int i = e + 1; i < t.Count; i++)
			{
				sb.Append(t[i][0] == 'L' ? t[i].Substring(1) : "");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Formats tokens from..to-1 with digit placeholders, decimal point, thousands
		/// separators and scaling commas.
		/// </summary>
		private static string Plain(List<string> t, int from, int to, double v)
		{
			int point = t.IndexOf(".", from, to - from);
			point = point < 0 ? to : point;
			bool group = false;
			for (int i = from; i < to; i++)
			{
				if (t[i] != ",")
				{
					continue;
				}
				// A comma with no later placeholder before the point or the end scales by 1000:
				// 12345 with 0, gives 12. A comma before the point with a placeholder ahead of it
				// turns on grouping.
				int next = t.FindIndex(i, to - i, x => IsDigit(x) || x == ".");
				if (next < 0 || t[next] == ".")
				{
					v /= 1000;
				}
				else if (i < point && t.FindIndex(from, i - from, IsDigit) >= 0)
				{
					group = true;
				}
			}
			List<int> ints = new List<int>();
			List<int> decs = new List<int>();
			for (int i = from; i < to; i++)
			{
				if (IsDigit(t[i]))
				{
					(i < point ? ints : decs).Add(i);
				}
			}
			// A zero integer part becomes empty, so 0.5 with #.00 gives .50 while 0.00 gives 0.50.
			string[] s = v.ToString("F" + decs.Count, invariant).Split('.');
			string digits = s[0] == "0" ? "" : s[0];
			char[] fraction = s.Length > 1 ? s[1].ToCharArray() : new char[0];
			// Trailing zeros under # vanish and under ? become spaces, stopping at a non-zero
			// digit or a 0 placeholder: 1.5 with 0.0# gives 1.5.
			for (int k = decs.Count - 1; k >= 0 && fraction[k] == '0' && t[decs[k]] != "0"; k--)
			{
				fraction[k] = t[decs[k]] == "?" ? ' ' : '\0';
			}
			if (group)
			{
				// Grouped digits pad to the count of 0 placeholders, get commas every three
				// digits, and print whole at the first integer placeholder: 1234567 with #,##0
				// gives 1,234,567.
				int zeros = ints.FindAll(i => t[i] == "0").Count;
				digits = digits.PadLeft(zeros, '0');
				for (int i = digits.Length - 3; i > 0; i -= 3)
				{
					digits = digits.Insert(i, ",");
				}
			}
			StringBuilder sb = new StringBuilder();
			for (int i = from; i < to; i++)
			{
				string token = t[i];
				int k = ints.IndexOf(i);
				if (k >= 0)
				{
					int fromRight = ints.Count - 1 - k;
					if (group)
					{
						sb.Append(k == 0 ? digits : "");
					}
					else if (k == 0 && digits.Length > fromRight)
					{
						// The first integer placeholder takes any surplus leading digits: 12345
						// with 00 gives 1234, then 5. A missing digit prints 0 under 0, a space
						// under ?, and nothing under #, so 7 with 000 gives 007.
						sb.Append(digits.Substring(0, digits.Length - fromRight));
					}
					else
					{
						sb.Append(fromRight < digits.Length ? digits[digits.Length - 1 - fromRight].ToString() : token == "0" ? "0" : token == "?" ? " " : "");
					}
				}
				else if (decs.Contains(i))
				{
					char c = fraction[decs.IndexOf(i)];
					sb.Append(c == '\0' ? "" : c.ToString());
				}
				else if (i == point)
				{
					sb.Append(ints.Count == 0 ? digits : "").Append('.');
				}
				else if (token[0] == 'L' || token == "%" || token == "/")
				{
					sb.Append(Literal(token));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// A fraction such as "# ?/?" or "?/8": the best numerator and denominator within the
		/// denominator's digits, or the fixed denominator.
		/// </summary>
		private static string Fraction(List<string> t, int slash, double v)
		{
			int start = slash;
			while (start > 0 && IsDigit(t[start - 1]))
			{
				start--;
			}
			bool whole = t.FindIndex(0, start, IsDigit) >= 0;
			int end = slash + 1;
			string fixedDen = "";
			int denDigits = 0;
			// Once a literal digit appears, it and the tokens after it form a fixed denominator,
			// as in ?/8 or ?/16.
			while (end < t.Count && (IsDigit(t[end]) || t[end].Length == 2 && t[end][0] == 'L' && char.IsDigit(t[end][1])))
			{
				if (fixedDen.Length > 0 || t[end][0] == 'L')
				{
					fixedDen += Literal(t[end]).Replace('#', '0').Replace('?', '0');
				}
				denDigits++;
				end++;
			}
			long ip = whole ? (long)Math.Floor(v) : 0;
			double f = v - ip;
			long num = 0;
			long den = 1;
			if (fixedDen.Length > 0)
			{
				den = long.Parse(fixedDen);
				num = (long)Math.Round(f * den, MidpointRounding.AwayFromZero);
			}
			else
			{
				double best = double.MaxValue;
				// Every denominator with up to denDigits digits is tried. A candidate must beat
				// the best by more than 1e-12, so ties keep the smaller denominator: 0.75 with ?/?
				// gives 3/4.
				for (long d = 1; d < Math.Pow(10, denDigits); d++)
				{
					long n = (long)Math.Round(f * d, MidpointRounding.AwayFromZero);
					if (Math.Abs(f - (double)n / d) < best - 1e-12)
					{
						best = Math.Abs(f - (double)n / d);
						num = n;
						den = d;
					}
				}
			}
			// A fraction that rounds to a whole number moves into the integer part: 0.999 with #
			// ?/? shows 1 with no fraction.
			if (whole && num == den)
			{
				ip++;
				num = 0;
			}
			StringBuilder sb = new StringBuilder();
			bool first = true;
			for (int i = 0; i < start; i++)
			{
				if (IsDigit(t[i]))
				{
					// The integer part prints only when it is nonzero or no fraction follows, and
					// literals before the fraction follow the same rule unless they precede every
					// placeholder. 2.5 with # ?/? gives 2 1/2.
					sb.Append(first && (ip != 0 || num == 0) ? ip.ToString() : "");
					first = false;
				}
				else if (t[i][0] == 'L' && (ip != 0 || num == 0 || first))
				{
					sb.Append(t[i].Substring(1));
				}
			}
			if (num != 0 || !whole)
			{
				sb.Append(num).Append('/').Append(den);
			}
			for (int i = end; i < t.Count; i++)
			{
				sb.Append(t[i][0] == 'L' || t[i] == "%" ? Literal(t[i]) : "");
			}
			return sb.ToString();
		}

		private static string FormatDate(List<string> t, double v)
		{
			bool ampm = t.Exists(x => x[0] == 'D' && x.Contains("/"));
			int decimals = 0;
			int point = t.FindIndex(x => x == ".");
			while (point >= 0 && point + decimals + 1 < t.Count && t[point + decimals + 1] == "0")
			{
				decimals++;
			}
			double scale = Math.Pow(10, decimals);
			// The value is rounded to the shown second decimals before it is split, so 10:59:59.6
			// with no decimals shows 11:00:00.
			double seconds = Math.Round(v * 86400 * scale, MidpointRounding.AwayFromZero) / scale;
			int days = (int)Math.Floor(seconds / 86400);
			// Serials below 60 count from 31 December 1899 and the rest from 30 December. So 1 is
			// 1 January 1900, 61 is 1 March 1900, and both 59 and 60 give 28 February 1900.
			DateTime date = (days < 60 ? new DateTime(1899, 12, 31) : new DateTime(1899, 12, 30)).AddDays(days);
			double time = seconds - days * 86400.0;
			int hour = (int)(time / 3600), minute = (int)(time / 60) % 60, second = (int)time % 60;
			string era = null;
			int eraYear = date.Year;
			foreach (string e in eras)
			{
				// The first entry whose start the date reaches wins, and its start year counts as
				// year 1. So 1 May 2019 gets year 1 of the first entry, and 30 April 2019 gets
				// year 31 of the second.
				if (date >= DateTime.ParseExact(e.Substring(0, 8), "yyyyMMdd", invariant))
				{
					era = e.Substring(8);
					eraYear = date.Year - int.Parse(e.Substring(0, 4)) + 1;
					break;
				}
			}
			bool hasEra = t.Exists(x => x.StartsWith("Dg"));
			DateTimeFormatInfo names = invariant.DateTimeFormat;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < t.Count; i++)
			{
				string x = t[i];
				int n = x.Length - 1;
				if (x[0] != 'D')
				{
					if (i == point && decimals > 0)
					{
						sb.Append('.').Append(Math.Round((time - Math.Floor(time)) * scale).ToString(new string('0', decimals), invariant));
						i += decimals;
					}
					else if (x[0] != 'C')
					{
						sb.Append(x[0] == 'L' ? x.Substring(1) : x == "G" ? "" : x);
					}
					continue;
				}
				switch (x[1])
				{
					case 'y':
						sb.Append(n > 2 ? date.Year.ToString("0000") : (date.Year % 100).ToString("00"));
						break;
					case 'm':
						int p = i > 0 ? t.FindLastIndex(i - 1, y => y[0] == 'D') : -1;
						int q = t.FindIndex(i + 1, y => y[0] == 'D');
						string prev = p < 0 ? "" : t[p], next = q < 0 ? "" : t[q];
						// m means minutes right after an hour token or right before a seconds
						// token, as in h:mm. Otherwise it is the month: mmm gives the
						// abbreviation, mmmmm the first letter, and longer runs the full name.
						if (prev.StartsWith("Dh") || prev.StartsWith("D[h") || next.StartsWith("Ds") || next.StartsWith("D[s"))
						{
							sb.Append(minute.ToString(n > 1 ? "00" : "0"));
						}
						else
						{
							sb.Append(n == 1 ? date.Month.ToString() : n == 2 ? date.Month.ToString("00") : n == 3 ? names.GetAbbreviatedMonthName(date.Month) : n == 5 ? names.GetMonthName(date.Month).Substring(0, 1) : names.GetMonthName(date.Month));
						}
						break;
					case 'd':
						sb.Append(n == 1 ? date.Day.ToString() : n == 2 ? date.Day.ToString("00") : n == 3 ? names.GetAbbreviatedDayName(date.DayOfWeek) : names.GetDayName(date.DayOfWeek));
						break;
					case 'h':
						int h = ampm ? (hour + 11) % 12 + 1 : hour;
						sb.Append(h.ToString(n > 1 ? "00" : "0"));
						break;
					case 's':
						sb.Append(second.ToString(n > 1 ? "00" : "0"));
						break;
					case '[':
						double total = Math.Floor(seconds / (x[2] == 'h' ? 3600 : x[2] == 'm' ? 60 : 1));
						// Elapsed totals are floored and padded to the count of bracketed letters:
						// 1.5 days with [h] gives 36.
						sb.Append(total.ToString(new string('0', n - 1), invariant));
						break;
					case 'g':
						// g gives the era letter, gg the first character of the name, and longer
						// runs the two-character name. Dates before every entry print nothing.
						sb.Append(era == null ? "" : n == 1 ? era.Substring(2) : n == 2 ? era.Substring(0, 1) : era.Substring(0, 2));
						break;
					case 'e':
						sb.Append(hasEra ? eraYear.ToString(n > 1 ? "00" : "0") : date.Year.ToString());
						break;
					default:
						// Before noon the part before the slash prints, otherwise the part after
						// it, keeping the format's case.
						sb.Append(hour < 12 ? x.Substring(1, x.Length > 4 ? 2 : 1) : x.Substring(x.Length > 4 ? 4 : 3));
						break;
				}
			}
			return sb.ToString();
		}
	}
}
