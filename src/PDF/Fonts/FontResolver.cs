using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharp.Fonts;

namespace JalvoRia.PDF.Fonts
{
	/// <summary>
	/// Resolves font families to the TrueType faces in the system font folders, matched by the
	/// family names (name ID 1, every language) the files hold. A face is named "path#index".
	/// </summary>
	internal class FontResolver : IFontResolver
	{
		public static readonly FontResolver Instance = new FontResolver();

		private readonly object sync = new object();
		private Dictionary<string, List<Face>> families;

		/// <summary>
		/// One face of a font file, with its style and, once asked for, the ranges its cmap maps.
		/// </summary>
		private class Face
		{
			public string Path;
			public int Index;
			public string Family;
			public bool Bold;
			public bool Italic;
			public string FullName;
			public string PostScript;
			public List<uint[]> Ranges;
		}

		/// <summary>
		/// Sets this resolver for PDFsharp unless the application set one.
		/// </summary>
		public static void Register()
		{
			if (GlobalFontSettings.FontResolver == null)
			{
				GlobalFontSettings.FontResolver = Instance;
			}
		}

		/// <summary>
		/// Installed faces with the same widths as common Windows families.
		/// </summary>
		private static readonly Dictionary<string, string> MetricAliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Arial", "Liberation Sans" }, { "Times New Roman", "Liberation Serif" }, { "Courier New", "Liberation Mono" },
			{ "Calibri", "Carlito" }
		};

		/// <summary>
		/// The family if it is installed and has every glyph of text; else an installed family
		/// that has them: a face of the same widths first, Japanese faces first for a Japanese family
		/// name, DejaVu Sans first otherwise, any installed face at last.
		/// </summary>
		public string Choose(string family, string text)
		{
			lock (this.sync)
			{
				List<Face> faces;
				if (this.Families.TryGetValue(family.ToLowerInvariant(), out faces) && faces.Count > 0 && CoversAll(faces[0], text))
				{
					return family;
				}
				bool mincho = family.IndexOf("明朝") >= 0 || family.IndexOf("mincho", StringComparison.OrdinalIgnoreCase) >= 0;
				bool gothic = family.IndexOf("ゴシック") >= 0 || family.IndexOf("gothic", StringComparison.OrdinalIgnoreCase) >= 0;
				bool fixedPitch = (mincho || gothic) && (family.StartsWith("ＭＳ") || family.StartsWith("MS")) && family.IndexOfAny(new char[] { 'P', 'Ｐ' }) < 0;
				List<string> names = new List<string>(mincho ? new string[] { "IPAPMincho", "IPAMincho" } : new string[] { "IPAPGothic", "IPAGothic" });
				if (fixedPitch)
				{
					names.Reverse();
				}
				bool japanese = mincho || gothic || family.StartsWith("HG") || family.Any(c => c >= '\u2E80');
				names.Insert(japanese ? 2 : 0, "DejaVu Sans");
				string metric;
				if (MetricAliases.TryGetValue(family, out metric))
				{
					names.Insert(0, metric);
				}
				List<Face> installed = this.families.Values.Where(f => f.Count > 0).Select(f => f[0]).ToList();
				List<Face> candidates = names.Where(n => this.families.ContainsKey(n.ToLowerInvariant())).Select(n => this.families[n.ToLowerInvariant()][0]).ToList();
				Face found = candidates.Concat(installed).FirstOrDefault(f => CoversAll(f, text));
				return (found ?? candidates.FirstOrDefault() ?? installed[0]).Family;
			}
		}

		/// <summary>
		/// {the name PDFsharp gives the face (its English full name less "bold" and "italic"),
		/// the face's PostScript name}.
		/// </summary>
		public string[] PlainName(string family, bool bold, bool italic)
		{
			Face face = this.Pick(family, bold, italic);
			string name = face.FullName ?? "";
			foreach (string word in new string[] { "bold", "italic" })
			{
				int at = name.IndexOf(word, StringComparison.OrdinalIgnoreCase);
				name = at > 0 ? name.Remove(at, word.Length) : name;
			}
			return new string[] { name.Trim(), face.PostScript };
		}

		/// <summary>
		/// Registers the faces of a font file (an EUDC file) under the file's path as family;
		/// null when the file holds no TrueType face.
		/// </summary>
		public string AddFile(string path)
		{
			lock (this.sync)
			{
				string key = path.ToLowerInvariant();
				if (!this.Families.ContainsKey(key))
				{
					this.families[key] = ReadFaces(path).Select(f => { f.Family = path; return f; }).ToList();
				}
				return this.families[key].Count > 0 ? path : null;
			}
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
		{
			Face face = this.Pick(familyName, bold, italic);
			return face == null ? null : new FontResolverInfo(face.Path + "#" + face.Index, bold && !face.Bold, italic && !face.Italic);
		}

		/// <summary>
		/// The family's face of the style, else of the weight, else the regular one.
		/// </summary>
		private Face Pick(string family, bool bold, bool italic)
		{
			lock (this.sync)
			{
				List<Face> faces;
				if (!this.Families.TryGetValue(family.ToLowerInvariant(), out faces) || faces.Count == 0)
				{
					return null;
				}
				return faces.FirstOrDefault(f => f.Bold == bold && f.Italic == italic)
					?? faces.FirstOrDefault(f => f.Bold == bold && !f.Italic)
					?? faces.FirstOrDefault(f => !f.Bold && !f.Italic)
					?? faces[0];
			}
		}

		/// <summary>
		/// The face's bytes; a face of a collection is copied out into a file of its own, since
		/// PDFsharp reads no collections.
		/// </summary>
		public byte[] GetFont(string faceName)
		{
			int hash = faceName.LastIndexOf('#');
			byte[] data = File.ReadAllBytes(faceName.Substring(0, hash));
			int offset = FaceOffset(data, int.Parse(faceName.Substring(hash + 1)));
			if (U32(data, 0) != 0x74746366)
			{
				return data;
			}
			int count = U16(data, offset + 4);
			int size = 12 + count * 16;
			for (int i = 0; i < count; i++)
			{
				size += (int)(U32(data, offset + 12 + i * 16 + 12) + 3) & ~3;
			}
			byte[] face = new byte[size];
			Array.Copy(data, offset, face, 0, 12 + count * 16);
			int pos = 12 + count * 16;
			for (int i = 0; i < count; i++)
			{
				int record = 12 + i * 16;
				int length = (int)U32(face, record + 12);
				Array.Copy(data, U32(face, record + 8), face, pos, length);
				face[record + 8] = (byte)(pos >> 24);
				face[record + 9] = (byte)(pos >> 16);
				face[record + 10] = (byte)(pos >> 8);
				face[record + 11] = (byte)pos;
				pos += (length + 3) & ~3;
			}
			return face;
		}

		/// <summary>
		/// Every installed face by lower-case family name, read at first use.
		/// </summary>
		private Dictionary<string, List<Face>> Families
		{
			get
			{
				lock (this.sync)
				{
					if (this.families == null)
					{
						Dictionary<string, List<Face>> found = new Dictionary<string, List<Face>>();
						string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
						string[] folders = { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts", Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts") };
						foreach (string folder in folders.Where(f => f.Length > 0 && Directory.Exists(f)).Distinct())
						{
							foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
							{
								string ext = Path.GetExtension(file).ToLowerInvariant();
								if (ext != ".ttf" && ext != ".ttc" && ext != ".otf")
								{
									continue;
								}
								foreach (Face face in ReadFaces(file))
								{
									foreach (string name in face.Family.Split('\n'))
									{
										List<Face> list;
										if (!found.TryGetValue(name.ToLowerInvariant(), out list))
										{
											found[name.ToLowerInvariant()] = list = new List<Face>();
										}
										list.Add(new Face { Path = face.Path, Index = face.Index, Family = name, Bold = face.Bold, Italic = face.Italic, FullName = face.FullName, PostScript = face.PostScript });
									}
								}
							}
						}
						this.families = found;
					}
					return this.families;
				}
			}
		}

		/// <summary>
		/// The TrueType-outline faces of a file with their family names joined by newlines; none
		/// for a file that cannot be read.
		/// </summary>
		private static List<Face> ReadFaces(string path)
		{
			List<Face> faces = new List<Face>();
			try
			{
				byte[] data = File.ReadAllBytes(path);
				int count = U32(data, 0) == 0x74746366 ? (int)U32(data, 8) : 1;
				for (int i = 0; i < count; i++)
				{
					int offset = FaceOffset(data, i);
					uint version = U32(data, offset);
					int name = Table(data, offset, "name");
					int head = Table(data, offset, "head");
					if ((version != 0x00010000 && version != 0x74727565) || name < 0 || head < 0 || Table(data, offset, "glyf") < 0)
					{
						continue;
					}
					HashSet<string> names = new HashSet<string>();
					Face face = new Face { Path = path, Index = i, Bold = (U16(data, head + 44) & 1) != 0, Italic = (U16(data, head + 44) & 2) != 0 };
					int strings = name + U16(data, name + 4);
					for (int r = 0; r < U16(data, name + 2); r++)
					{
						int rec = name + 6 + r * 12;
						int platform = U16(data, rec);
						int id = U16(data, rec + 6);
						int start = strings + U16(data, rec + 10);
						int length = U16(data, rec + 8);
						string text = platform == 1 ? Encoding.ASCII.GetString(data, start, length) : Encoding.BigEndianUnicode.GetString(data, start, length);
						if (id == 1 && platform != 2)
						{
							names.Add(text);
						}
						else if (id == 4 && platform == 3 && U16(data, rec + 4) == 0x409 && face.FullName == null)
						{
							face.FullName = text;
						}
						else if (id == 6 && face.PostScript == null)
						{
							face.PostScript = text;
						}
					}
					face.Family = string.Join("\n", names);
					faces.Add(face);
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is IndexOutOfRangeException || e is ArgumentException)
			{
			}
			return faces;
		}

		/// <summary>
		/// Whether the face's cmap (format 4 or 12 of the Windows subtables) maps every
		/// character of text.
		/// </summary>
		private static bool CoversAll(Face face, string text)
		{
			if (face.Ranges == null)
			{
				face.Ranges = new List<uint[]>();
				byte[] data = File.ReadAllBytes(face.Path);
				int offset = FaceOffset(data, face.Index);
				int cmap = Table(data, offset, "cmap");
				for (int i = 0; cmap >= 0 && i < U16(data, cmap + 2); i++)
				{
					int sub = cmap + (int)U32(data, cmap + 4 + i * 8 + 4);
					if (U16(data, cmap + 4 + i * 8) != 3)
					{
						continue;
					}
					if (U16(data, sub) == 4)
					{
						int segments = U16(data, sub + 6) / 2;
						for (int s = 0; s < segments; s++)
						{
							face.Ranges.Add(new uint[] { (uint)U16(data, sub + 16 + segments * 2 + s * 2), (uint)U16(data, sub + 14 + s * 2) });
						}
					}
					else if (U16(data, sub) == 12)
					{
						for (int g = 0; g < U32(data, sub + 12); g++)
						{
							face.Ranges.Add(new uint[] { U32(data, sub + 16 + g * 12), U32(data, sub + 20 + g * 12) });
						}
					}
				}
			}
			return text.All(c => char.IsSurrogate(c) || char.IsControl(c) || face.Ranges.Any(r => r[0] <= c && c <= r[1]));
		}

		private static int FaceOffset(byte[] data, int index)
		{
			return U32(data, 0) == 0x74746366 ? (int)U32(data, 12 + index * 4) : 0;
		}

		/// <summary>
		/// The offset of a table of the face at offset, -1 when missing.
		/// </summary>
		private static int Table(byte[] data, int offset, string tag)
		{
			for (int i = 0; i < U16(data, offset + 4); i++)
			{
				int rec = offset + 12 + i * 16;
				if (Encoding.ASCII.GetString(data, rec, 4) == tag)
				{
					return (int)U32(data, rec + 8);
				}
			}
			return -1;
		}

		private static int U16(byte[] data, int pos)
		{
			return (data[pos] << 8) | data[pos + 1];
		}

		private static uint U32(byte[] data, int pos)
		{
			return (uint)((data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3]);
		}
	}
}
