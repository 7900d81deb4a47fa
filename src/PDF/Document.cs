using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalvoRia.ExcelCreatorShared;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Security;

namespace JalvoRia.PDF
{
	/// <summary>
	/// A PDF being written: pages, metadata, encryption and image resources.
	/// </summary>
	public class Document
	{
		private readonly PdfDocument pdf = new PdfDocument();
		private readonly List<Drawing.Graphics> pages = new List<Drawing.Graphics>();

		/// <summary>
		/// PDFsharp's names of the legacy fonts' faces and their PostScript names.
		/// </summary>
		internal readonly Dictionary<string, string> PlainNames = new Dictionary<string, string>();

		public Document()
		{
			Fonts.FontResolver.Register();
		}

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
		public Drawing.Graphics AddPage(double width, double height, float dpiX, float dpiY)
		{
			PdfPage page = this.pdf.AddPage();
			page.Width = XUnit.FromPoint(width);
			page.Height = XUnit.FromPoint(height);
			Drawing.Graphics graphics = new Drawing.Graphics(this, XGraphics.FromPdfPage(page), dpiX, dpiY);
			this.pages.Add(graphics);
			return graphics;
		}

		/// <summary>
		/// Ends drawing on every page and writes the PDF; the stream stays open.
		/// </summary>
		public void Save(Stream stream)
		{
			foreach (Drawing.Graphics page in this.pages)
			{
				page.Close();
			}
			// A legacy font is named without PDFsharp's subset tag, by its PostScript name (a style
			// PDFsharp adds after a comma stays).
			foreach (PdfDictionary font in this.pdf.Internals.GetAllObjects().OfType<PdfDictionary>())
			{
				foreach (string key in new string[] { "/BaseFont", "/FontName" })
				{
					string name = font.Elements.GetName(key);
					string[] parts = name.Substring(name.IndexOf('+') + 1).Split(new char[] { ',' }, 2);
					string plain;
					if (name.IndexOf('+') > 0 && this.PlainNames.TryGetValue(parts[0], out plain))
					{
						font.Elements.SetName(key, "/" + plain + (parts.Length > 1 ? "," + parts[1] : ""));
					}
				}
			}
			// PDFsharp writes its own name first in Producer and keeps this one as the original.
			string[][] info = { new string[] { "/Title", this.Title }, new string[] { "/Author", this.Author }, new string[] { "/Subject", this.Subject }, new string[] { "/Creator", this.Creator }, new string[] { "/Producer", this.Producer } };
			foreach (string[] entry in info.Where(e => !string.IsNullOrEmpty(e[1])))
			{
				this.pdf.Info.Elements.SetString(entry[0], entry[1]);
			}
			if (!string.IsNullOrEmpty(this.OwnerPassword) || !string.IsNullOrEmpty(this.UserPassword))
			{
				PdfSecuritySettings security = this.pdf.SecuritySettings;
				security.OwnerPassword = this.OwnerPassword ?? "";
				security.UserPassword = this.UserPassword ?? "";
				switch (this.EncryptionType)
				{
					case PdfEncryptionType.RC4_40:
						this.pdf.SecurityHandler.SetEncryptionToV1();
						break;
					case PdfEncryptionType.RC4_128:
						this.pdf.SecurityHandler.SetEncryptionToV2With128Bits();
						break;
					default:
						this.pdf.SecurityHandler.SetEncryptionToV4UsingAES(true);
						break;
				}
				security.PermitPrint = (this.Permit & PdfPermit.Print) != 0;
				security.PermitModifyDocument = (this.Permit & PdfPermit.Modify) != 0;
				// PDFsharp has one bit for copying and extracting content.
				security.PermitExtractContent = (this.Permit & (PdfPermit.Copy | PdfPermit.Extract)) != 0;
				security.PermitAnnotations = (this.Permit & PdfPermit.Annotate) != 0;
				security.PermitFormsFill = (this.Permit & PdfPermit.FillForm) != 0;
				security.PermitAssembleDocument = (this.Permit & PdfPermit.Assemble) != 0;
				security.PermitFullQualityPrint = (this.Permit & PdfPermit.FullQualityPrint) != 0;
			}
			this.pdf.Save(stream, false);
		}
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
