/*
 * Takes a workbook path and an output directory, creates the directory, and runs three separate
 * conversions of the same workbook, each with its own disposable creator, printing each call's
 * result. In the image pass, the ImagePageSaved handler itself saves each delivered image as a PNG
 * named by its page number.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using JalvoRia.ExcelCreator;

// Converts a workbook to OUTDIR/NAME.pdf, OUTDIR/NAME_N.png (one per page) and OUTDIR/NAME.html.
class Program
{
	static int Main(string[] args)
	{
		// Exit code 2 marks wrong usage.
		if (args.Length != 2)
		{
			Console.WriteLine("usage: Convert.exe BOOK OUTDIR");
			return 2;
		}
		string book = args[0];
		string outDir = args[1];
		string name = Path.GetFileNameWithoutExtension(book);
		Directory.CreateDirectory(outDir);

		using (PdfCreator pdf = new PdfCreator(book))
		{
			Console.WriteLine("pdf: " + pdf.SaveAs(Path.Combine(outDir, name + ".pdf")));
		}

		using (PdfCreator images = new PdfCreator(book))
		{
			images.PdfQuality = 96;
			images.View.ImagePageSaved += (sender, e) =>
				e.Image.Save(Path.Combine(outDir, name + "_" + e.PageNumber + ".png"), ImageFormat.Png);
			Console.WriteLine("png: " + images.SaveImage());
		}

		using (HtmlCreator html = new HtmlCreator(book))
		{
			Console.WriteLine("html: " + html.SaveAs(Path.Combine(outDir, name + ".html")));
		}
		return 0;
	}
}
