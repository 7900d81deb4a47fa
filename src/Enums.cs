using System;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Result codes of the conversion jobs. Both spellings of success are used by the callers.
	/// </summary>
	public enum ErrorNo
	{
		Success = 0,
		SUCCESS = 0,
		NoFileName,
		NoProperPtr,
		INVALID_EXCEL_FILE,
		OUTSIDE_PRINT_AREA
	}

	/// <summary>
	/// Excel and Excel2003 are the binary .xls format, Excel2007 is .xlsx.
	/// </summary>
	public enum ExcelFileType
	{
		Excel = 0,
		Excel2003 = 0,
		Excel2007
	}

	/// <summary>
	/// UseMemory reads the workbook into memory and releases the file at once; ReadOnly keeps it
	/// open, shared, until Document.Close().
	/// </summary>
	public enum StreamMode
	{
		UseMemory,
		ReadOnly
	}

	public enum DocType
	{
		HTML4,
		HTML5
	}

	public enum GraphicsMode
	{
		Graphics,
		Calc,
		Pdf
	}

	/// <summary>
	/// Excel's border style codes.
	/// </summary>
	public enum BorderWidth
	{
		None = 0,
		Thin,
		Medium,
		Dashed,
		Dotted,
		Thick,
		Double,
		Hair,
		MediumDashed,
		ThinDashDot,
		MediumDashDot,
		ThinDashDotDot,
		MediumDashDotDot,
		SlantedDashDot = 13
	}

	/// <summary>
	/// Excel's vertical alignment codes.
	/// </summary>
	public enum AlignmentStyle
	{
		Top = 0,
		Middle = 1,
		Bottom = 2,
		Justify = 3,
		DisPersed = 4
	}

	public enum DataValidationType
	{
		Any,
		Integer,
		Decimal,
		List,
		Date,
		Time,
		TextLength,
		Custom
	}

	public enum DataValidationOperator
	{
		Between,
		NotBetween,
		Equal,
		NotEqual,
		GreaterThan,
		LessThan,
		GreaterThanOrEqual,
		LessThanOrEqual
	}

	/// <summary>
	/// The format of a picture's bytes (CanvasImage.imageType, ImageBinary).
	/// </summary>
	public enum Type
	{
		Bmp,
		Jpeg,
		Png,
		Gif,
		Emf,
		Wmf
	}
}

namespace JalvoRia.ExcelCreatorShared
{
	/// <summary>
	/// How pictures are stored in a PDF.
	/// </summary>
	public enum ImageType
	{
		Bitmap,
		Jpeg
	}

	public enum PdfEncryptionType
	{
		AES128,
		RC4_40,
		RC4_128
	}

	/// <summary>
	/// What an encrypted PDF permits; 0 permits nothing.
	/// </summary>
	[Flags]
	public enum PdfPermit
	{
		None = 0,
		Print = 1,
		Modify = 2,
		Copy = 4,
		Annotate = 8,
		FillForm = 16,
		Extract = 32,
		Assemble = 64,
		FullQualityPrint = 128
	}
}
