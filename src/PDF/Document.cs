using System;
using System.IO;
using JalvoRia.ExcelCreatorShared;

namespace JalvoRia.PDF
{
	/// <summary>
	/// A PDF being written: pages, metadata, encryption and image resources.
	/// </summary>
	public class Document
	{
		public Document() { throw new NotImplementedException(); }

		public Resources Resources { get; } = new Resources();
		public string Title { get; set; }
		public string Author { get; set; }
		public string Subject { get; set; }
		public string Creator { get; set; }
		public string Producer { get; set; }
		public string OwnerPassword { get; set; }
		public string UserPassword { get; set; }
		public PdfEncryptionType EncryptionType { get; set; }
		public PdfPermit Permit { get; set; }
		/// <summary>font names embedded whole; others are embedded as a subset</summary>
		public string[] EmbedFonts { get; set; }
		/// <summary>EUDC font files for the three fonts PdfCreator.PdfEUDCFiles names</summary>
		public string[][] EudcFiles { get; set; }
		/// <summary>draw a backslash as the yen sign</summary>
		public bool IsReplaceYenSign { get; set; }
		/// <summary>embed the listed Japanese fonts whole under their plain PostScript name</summary>
		public bool IsRegacyFontStyle { get; set; }

		/// <summary>
		/// Adds a page of the given size in points and returns its graphics at dpi.
		/// </summary>
		public Drawing.Graphics AddPage(double width, double height, float dpiX, float dpiY) { throw new NotImplementedException(); }

		public void Save(Stream stream) { throw new NotImplementedException(); }
	}

	/// <summary>
	/// How the document stores pictures.
	/// </summary>
	public class Resources
	{
		public Objects.ImageObject.ImageType ImageType;
		public bool DisableTransparent;
	}
}
