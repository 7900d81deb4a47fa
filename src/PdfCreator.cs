/*
 * Converts an Excel workbook, named by path or supplied as a stream, into a PDF or into page
 * images. Stream constructors first copy the stream to a temporary work file and point the source
 * name at it. Output settings stay in fields until a save. At that point SavePDF or SaveImage
 * pushes all of them into the Document and sets the View's DPI, Document and canvas images. It
 * then loads the sheets once through SetViewData and lets the View write the result. The work file
 * is deleted once a save with sheets has run, and again on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using JalvoRia.ExcelCreatorShared;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Dispose releases the Document and removes any work file, so each instance should be disposed
	/// when done.
	/// </summary>
	public class PdfCreator : IDisposable
	{
        private const string productName = "ExcelCreator 2016";

        private const string companyName = "JalvoRia Corp.";

		protected bool disposed;

        private View view;

		/// <summary>
		/// Title, application and producer default to one constant and the author to another; a
		/// null Subject is passed on to the Document as is.
		/// </summary>
		private string pdfTitle = productName;

		private string pdfAuthor = companyName;

		private string pdfSubject;

		private string pdfApplication = productName;

        private string pdfProducer = productName;

		/// <summary>
		/// Used as both the horizontal and the vertical DPI of the View, and also handed to the
		/// Document as PdfQuality.
		/// </summary>
		private int pdfQuality = 960;

		private ImageType pdfImageType;

		private string[] pdfEmbedFonts;

		private int pdfPatternQuality = 0;

		private bool isReplaceYenSign = true;

		private string pdfOwnerPassword;

        private string pdfUserPassword;

        private PdfEncryptionType pdfEncryptionType = PdfEncryptionType.AES128;

        private PdfPermit pdfPermit;

        /// <summary>
        /// Set by the first save; later saves skip SetViewData and reuse sheetCount and the items
        /// already built in the View, so the workbook is read only once per instance.
        /// </summary>
        private bool isSetViewData = false;

        /// <summary>
        /// A zero from the first load is cached too, so every later save returns INVALID_EXCEL_FILE
        /// without reading the workbook again.
        /// </summary>
        private int sheetCount;

        private string excelFileName;

        private bool doubleMode = false;

        private bool pdfIsRegacyFontStyle;

        private bool applyPrintArea;

        private bool applyPrintTitle;

        private bool applyFormula;

		private Document document;

		/// <summary>
		/// Non-null only while a temporary copy made by CreateWorkFile exists; DeleteWorkFile
		/// removes that file and resets this field to null.
		/// </summary>
		private string workFileName;

        private string[][] pdfEudcFiles;

        /// <summary>
        /// Passed unchanged to Document.LimitCellPosition on each save.
        /// </summary>
        private Point limitCellPosition = new Point(-1,-1);

        /// <summary>
        /// Shared by reference with the View on each save; the setter may clear the previous list.
        /// </summary>
        private List<CanvasImage> canvasImages;

        public PdfCreator( string sourceName )
		{
			this.excelFileName = sourceName;
			this.document = new Document( "PdfCreator", StreamMode.UseMemory );
			this.view = new View();
			// The file type is derived from the extension right away, so it is set before any save
			// reads the workbook.
			this.SetFileType();
		}

		public PdfCreator( string sourceName , StreamMode streamMode )
		{
			this.excelFileName = sourceName;
			this.document = new Document( "PdfCreator" , streamMode );
			this.view = new View();
			this.SetFileType();
		}

		/// <summary>
		/// Uses the given file type as is instead of deriving it from the extension, so a file
		/// whose extension does not match can still be read with the chosen type.
		/// </summary>
		public PdfCreator( string sourceName, StreamMode streamMode, ExcelFileType excelFileType)
		{
			this.excelFileName = sourceName;
            this.document = new Document("PdfCreator", streamMode);
            this.document.ExcelFileType = excelFileType;
			this.view = new View();
		}

        public PdfCreator( Stream sourceStream, ExcelFileType excelFileType )
		{
			this.document = new Document( "PdfCreator" , StreamMode.UseMemory );
            this.document.ExcelFileType = excelFileType;
			// Copies the stream to a work file and redirects excelFileName to it; SetFileType is
			// not called, so the type passed in is kept.
			this.CreateWorkFile( sourceStream );
			this.view = new View();
		}

		public PdfCreator( Stream sourceStream, ExcelFileType excelFileType, StreamMode streamMode )
		{
			this.document = new Document( "PdfCreator" , streamMode );
            this.document.ExcelFileType = excelFileType;
			this.CreateWorkFile( sourceStream );
			this.view = new View();
		}

		/// <summary>
		/// インスタンスによって占有されている全てのリソースを解放します。
		/// </summary>
		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
			if ( !this.disposed )
			{
				if ( disposing )
				{
					if ( this.document != null )
					{
						// Disposeを呼び出す。
						this.document.Dispose();
					}
					// Removes the temporary copy made by a stream constructor, if one still
					// exists.
					this.DeleteWorkFile();
				}
			}
			this.disposed = true;
		}

		public View View
		{
			get
			{
				return this.view;
			}
		}

		public string ExcelFileName
		{
			set
			{
				// Any work file from a stream constructor is deleted first, because the new name
				// replaces it. The type is then re-derived from the new extension, which overrides
				// a type given to a constructor.
				this.DeleteWorkFile();
				this.excelFileName = value;
				this.SetFileType();
			}
		}

		public bool DoubleMode
		{
			get
			{
				return this.doubleMode;
			}
			set
			{
				this.doubleMode = value;
			}
		}

		public string PdfTitle
		{
			get
			{
				return this.pdfTitle;
			}
			set
			{
				this.pdfTitle = value;
			}
		}

		public string PdfAuthor
		{
			get
			{
				return this.pdfAuthor;
			}
			set
			{
				this.pdfAuthor = value;
			}
		}

		public string PdfSubject
		{
			get
			{
				return this.pdfSubject;
			}
			set
			{
				this.pdfSubject = value;
			}
		}

		public string PdfApplication
		{
			get
			{
				return this.pdfApplication;
			}
			set
			{
				this.pdfApplication = value;
			}
		}

        public string PdfProducer
        {
            get
            {
                return this.pdfProducer;
            }
            set
            {
                this.pdfProducer = value;
            }
        }

        public ImageType PdfImageType
		{
			get
			{
				return this.pdfImageType;
			}
			set
			{
				this.pdfImageType = value;
			}
		}

		/// <summary>
		/// Embedding the font name list.
		/// </summary>
		public string[] PdfEmbedFonts
		{
			get
			{
				return this.pdfEmbedFonts;
			}
			set
			{
				// A null value is ignored and keeps the current list; otherwise the array is
				// copied, so later edits to the caller's array do not change the fonts used.
				if( value != null )
				{
					this.pdfEmbedFonts = new string[ value.Length ];
					value.CopyTo( this.pdfEmbedFonts, 0 );
				}
			}
		}

		public int PdfQuality
		{
			get
			{
				return this.pdfQuality;
			}
			set
			{
				this.pdfQuality = value;
			}
		}

		public int PdfPatternQuality
		{
			get
			{
				return this.pdfPatternQuality;
			}
			set
			{
				this.pdfPatternQuality = value;
			}
		}

		public bool IsReplaceYenSign
		{
			set
			{
				this.isReplaceYenSign = value;
			}
		}
		
		public string PdfOwnerPassword
		{
			get
			{
				return this.pdfOwnerPassword;
			}
			set
			{
				this.pdfOwnerPassword = value;
			}
		}

		public string PdfUserPassword
		{
			get
			{
				return this.pdfUserPassword;
			}
			set
			{
				this.pdfUserPassword = value;
			}
		}

		public PdfEncryptionType PdfEncryptionType
		{
			get
			{
				return this.pdfEncryptionType;
			}
			set
			{
				this.pdfEncryptionType = value;
			}
		}

		public PdfPermit PdfPermit
		{
			get
			{
				return this.pdfPermit;
			}
			set
			{
				this.pdfPermit = value;
			}
		}

        /// <summary>
        /// PDFの以下の日本語フォントに対して、Acrobatの標準フォント名を使用するかどうかを設定する（以下の文字フォント名に対応する名前）
        /// </summary>
        /// <remarks>
        /// MS Pゴシック, MS P明朝, MSゴシック, MS 明朝, HG正楷書体-PRO, HGゴシックM, HGMaruGothicMPRO, HGP創英角ﾎﾟｯﾌﾟ体, ＭＳ ゴシック, ＭＳ 明朝, ＭＳ Ｐゴシック, ＭＳ Ｐ明朝, メイリオ, ﾒｲﾘｵ, Meiryou
        /// </remarks>
		[System.ComponentModel.EditorBrowsable( System.ComponentModel.EditorBrowsableState.Never )]
        public bool PdfIsRegacyFontStyle
        {
            get
            {
                return this.pdfIsRegacyFontStyle;
            }
            set
            {
                this.pdfIsRegacyFontStyle = value;
            }
        }


        /// <summary>
        /// EUDCを埋め込むためのフォントファイルパス（３つの文字 ＭＳ Ｐ明朝, ＭＳ Ｐゴシック, ＭＳ ゴシックそれぞれに対応したパス）
        /// </summary>
        /// <remarks>
        /// EUDCを使うには、Excelに以下の登録がしてある必要があります。
        /// コンパネ→地域と言語（Win7は地域）→管理のタグ、[フォントをリンクする・ドキュメントとプログラムで使われるフォントの文字]として登録
        /// 置き換える方→"EUDCFnot.ttc,1"  置き換えられる方（上記3文字）
        /// </remarks>
        /// <example>
        /// EUDCフォント（Youtong-mincho.ttfとYuruka-goth.ttf）をＭＳ Ｐ明朝、ＭＳ Ｐゴシック、ＭＳ ゴシックの外字として使う場合のサンプル
        /// <code lang="cs">
        /// string[][] eudc = new string[][] { new string[]{ @"C:\test\Youtong-mincho.ttf" ,@"C:\test\Youtong-mincho.ttf" , @"C:\test\Youtong-mincho.ttf" } , 
        ///                                    new string[]{ @"C:\test\Yuruka-goth.ttf" , @"C:\test\Yuruka-goth.ttf" , @"C:\test\Yuruka-goth.ttf" } };
        /// SampleCreator excel = new SampleCreator( "test2.xlsx" );
        /// excel.PdfEUDCFiles = eudc;
        /// ErrorNo result = excel.SaveAsPdf(@"C:\test\SampleCreator.pdf");
        /// </code>
        /// 【必要なコンパネ登録】2つ目のフォント（Yuruka-goth.ttf）で試す場合は、以下の設定が必要（Youtong-mincho.ttfがEUDCFnot.ttc,0になる）
        /// EUDCFnot.ttc,1	ＭＳ ゴシック
        /// EUDCFnot.ttc,2	ＭＳ Ｐゴシック
        /// </example> 
        public string[][] PdfEUDCFiles
        {
            set
            {
                if (value != null)
                {
                    // Only the outer array is copied; the inner per-font path arrays are still
                    // shared with the caller. A null value is ignored.
                    this.pdfEudcFiles = new string[value.Length][];
                    value.CopyTo(this.pdfEudcFiles, 0);
                }
            }
        }


        public bool ApplyPrintArea
        {
            set
            {
                this.applyPrintArea = value;
            }
        }

        public bool ApplyPrintTitle
        {
            set
            {
                this.applyPrintTitle = value;
            }
        }

        public bool ApplyFormula
        {
            set
            {
                this.applyFormula = value;
            }
        }

        /// <summary>
        /// 矩形描画の上限のセル番地
        /// </summary>
        public Point LimitCellPosition
        {
            set
            {
                this.limitCellPosition = value;
            }
        }

        public List<CanvasImage> CanvasImages
        {
            set
            {
                // Clears the previous list before replacing it. The same list passed again is
                // kept as it is.
                if (this.canvasImages != null && this.canvasImages != value)
                {
                    this.canvasImages.Clear();
                }
                this.canvasImages = value;
            }
        }

        public bool IsPdfSaved
        {
            get
            {
                // False when no View exists; otherwise reports the View's own flag.
                return ( ( this.view != null ) && ( this.view.IsPdfSaved ) );
            }
        }

        public ErrorNo SaveAs( string fileName )
		{
			FileStream saveStream;
			try
			{
				// FileStream throws ArgumentException for an empty or malformed path, which gives
				// NoFileName. Every other open failure is turned into an error code too.
				saveStream = new FileStream(fileName, FileMode.Create);
			}
			catch ( ArgumentException )
			{
				return ErrorNo.NoFileName;
			}
			catch
			{
				return ErrorNo.INVALID_EXCEL_FILE;
			}
			// The stream is closed even when SavePDF throws.
			try
			{
				return this.SavePDF( saveStream, false );
			}
			finally
			{
				saveStream.Close();
			}
		}

		public ErrorNo SaveAs( string fileName , bool delete )
		{
			FileStream saveStream;
			try
			{
				saveStream = new FileStream(fileName, FileMode.Create);
			}
			catch ( ArgumentException )
			{
				return ErrorNo.NoFileName;
			}
			catch
			{
				return ErrorNo.INVALID_EXCEL_FILE;
			}
			try
			{
				return this.SavePDF( saveStream, delete );
			}
			finally
			{
				saveStream.Close();
			}
		}

        /// <summary>
        /// The caller's stream is written but not closed here, unlike in the file-name overloads.
        /// </summary>
        public ErrorNo SaveAs( Stream saveStream )
        {
            return this.SavePDF( saveStream , false );
        }

        public ErrorNo SaveAs( Stream saveStream, bool delete )
        {
            return this.SavePDF(saveStream, delete);
        }

        /// <summary>
        /// Every setting is copied into the Document on each call, so the Document holds the
        /// current property values whenever the View writes, even though the sheet data is not
        /// reloaded.
        /// </summary>
        private ErrorNo SavePDF( Stream saveStream , bool delete )
		{
            this.document.DoubleMode = this.doubleMode;
            this.document.PdfAuthor = this.pdfAuthor;
            this.document.PdfApplication = this.pdfApplication;
            this.document.PdfEmbedFonts = this.pdfEmbedFonts;
            this.document.PdfImageType = this.pdfImageType;
            this.document.PdfProducer = this.pdfProducer;
            this.document.PdfQuality = this.pdfQuality;
            this.document.PdfPatternQuality = this.pdfPatternQuality;
            this.document.PdfSubject = this.pdfSubject;
            this.document.PdfTitle = this.pdfTitle;
            this.document.PdfOwnerPassword = this.pdfOwnerPassword;
            this.document.PdfUserPassword = this.pdfUserPassword;
            this.document.PdfEncryptionType = this.pdfEncryptionType;
            this.document.PdfPermit = this.pdfPermit;
            this.document.PdfEUDCFiles = this.pdfEudcFiles;
            this.document.PdfIsReplaceYenSign = this.isReplaceYenSign;
            this.document.PdfIsRegacyFontStyle = this.pdfIsRegacyFontStyle;

            this.document.PdfApplyPrintArea = this.applyPrintArea;
            this.document.ApplyPrintTitle = this.applyPrintTitle;
            this.document.ApplyFormula = this.applyFormula;
            this.document.LimitCellPosition = this.limitCellPosition;

            // The View is configured before SetViewData runs, so MakeItem works on a View that
            // already has its DPI, Document and canvas images.
            this.view.SetDpi( this.PdfQuality , this.PdfQuality );

            this.view.Document = this.document;

            this.view.CanvasImages = this.canvasImages;

			if( !this.isSetViewData )
			{
                this.sheetCount = this.SetViewData( this.view );
            }

			this.isSetViewData = true;

            // Zero sheets yields INVALID_EXCEL_FILE, leaving the stream untouched and any work
            // file in place.
            if( this.sheetCount == 0 )
            {
                return ErrorNo.INVALID_EXCEL_FILE;
            }
            else
            {
                ErrorNo errorNo = this.view.SavePdf( saveStream, this.sheetCount );

                // Whatever error code the View returned is passed through; the sheet data is
                // already cached, so the temporary copy is no longer needed.
                this.DeleteWorkFile();

                return errorNo;
            }
		}

        public ErrorNo SaveImage()
        {
            return this.SaveImage( false );
        }

        /// <summary>
        /// Same setup as SavePDF, but the View renders images for the loaded sheets instead of
        /// writing a stream, and SUCCESS is returned whenever sheets were loaded.
        /// </summary>
        private ErrorNo SaveImage( bool delete )
        {
            this.document.DoubleMode = this.doubleMode;
            this.document.PdfAuthor = this.pdfAuthor;
            this.document.PdfApplication = this.pdfApplication;
            this.document.PdfEmbedFonts = this.pdfEmbedFonts;
            this.document.PdfImageType = this.pdfImageType;
            this.document.PdfProducer = this.pdfProducer;
            this.document.PdfQuality = this.pdfQuality;
            this.document.PdfPatternQuality = this.pdfPatternQuality;
            this.document.PdfSubject = this.pdfSubject;
            this.document.PdfTitle = this.pdfTitle;
            this.document.PdfOwnerPassword = this.pdfOwnerPassword;
            this.document.PdfUserPassword = this.pdfUserPassword;
            this.document.PdfEncryptionType = this.pdfEncryptionType;
            this.document.PdfPermit = this.pdfPermit;
            this.document.PdfEUDCFiles = this.pdfEudcFiles;
            this.document.PdfIsReplaceYenSign = this.isReplaceYenSign;
            this.document.PdfIsRegacyFontStyle = this.pdfIsRegacyFontStyle;

            this.document.PdfApplyPrintArea = this.applyPrintArea;
            this.document.ApplyPrintTitle = this.applyPrintTitle;
            this.document.ApplyFormula = this.applyFormula;
            this.document.LimitCellPosition = this.limitCellPosition;

            this.view.SetDpi(this.PdfQuality, this.PdfQuality);

            this.view.Document = this.document;

            this.view.CanvasImages = this.canvasImages;

            if (!this.isSetViewData)
            {
                this.sheetCount = this.SetViewData(this.view);
            }
            this.isSetViewData = true;

            if (this.sheetCount == 0)
            {
                return ErrorNo.INVALID_EXCEL_FILE;
            }
            else
            {
                this.view.SaveImage(this.sheetCount);

                this.DeleteWorkFile();

                return ErrorNo.SUCCESS;
            }
        }


		/// <summary>
		/// Loads the workbook through the Document, closes it, then builds View items sheet by
		/// sheet from Document.ViewData; returns the sheet count, with 0 meaning nothing was built.
		/// </summary>
		private int SetViewData( View view ) 
		{
			int sheetCount = this.document.SetViewData( this.excelFileName );
			this.document.Close();

			if( sheetCount == 0 )
			{
				return 0;
			}

			// One page list variable is passed by ref through all MakeItem calls, starting as
			// null, so MakeItem can create it and later sheets can continue it; for example, 3
			// sheets give calls for indices 0, 1 and 2 that share the same variable.
			List<PageData> pageList = null;
			for( int i = 0 ; i < sheetCount ; i++ )
			{
				view.MakeItem( this.document.ViewData[i] , i , ref pageList );
			}

			return sheetCount;
		}

		private void SetFileType()
		{
			// The comparison ignores case: "Book.XLS" maps to Excel, while ".xlsx", ".xlsm", any
			// other extension or no extension maps to Excel2007.
			if ( String.Compare( Path.GetExtension( this.excelFileName ) , ".xls" , true ) == 0 )
			{
				this.document.ExcelFileType = ExcelFileType.Excel;
			}
			else
			{
				this.document.ExcelFileType = ExcelFileType.Excel2007;
			}
		}

		private void CreateWorkFile( Stream sourceStream	) 
		{
            // A configured Document.TemporaryPath is used for the name; otherwise
            // Path.GetTempFileName creates an empty file in the system temp folder, which the copy
            // below overwrites.
            if (!string.IsNullOrEmpty(Document.TemporaryPath))
            {
                Tools.GetRandomFileName( Document.TemporaryPath, "", "tmp", out this.workFileName );

            }
            else
            {
                this.workFileName = Path.GetTempFileName();
            }

            try
            {
                // Copies the whole stream from its start, however many bytes each Read returns.
                sourceStream.Seek(0, SeekOrigin.Begin);

                FileStream stream = new FileStream(this.workFileName, FileMode.Create);
                sourceStream.CopyTo(stream);
                stream.Close();

            }
            catch
            {
            }
            // From here on SetViewData reads this copy, not the caller's stream, so the stream is
            // not needed after construction.
            this.excelFileName = this.workFileName;
		}

		private void DeleteWorkFile()
		{
			if( !String.IsNullOrEmpty( this.workFileName ) )
			{
                File.Delete( this.workFileName );
                // Clearing the name makes repeated calls from saves, the ExcelFileName setter and
                // Dispose harmless.
                this.workFileName = null;
			}
		}
	}

    /// <summary>
    /// Describes one image to draw on a sheet: raw bytes with their type, the anchoring cell
    /// position and sheet number, a pixel offset within that cell and a size. A list of them goes
    /// to the View through CanvasImages.
    /// </summary>
    public class CanvasImage
    {
        public Type imageType;
        
        public byte[] imageBinary;

        /// <summary>
        /// 図形の座標
        /// 列方向のドキュメントアンカー位置
        /// </summary>
        public int x;

        /// <summary>
        /// 図形の座標
        /// 行方向のドキュメントアンカー位置
        /// </summary>
        public int y;

        /// <summary>
        /// シート番号
        /// </summary>
        public int sheetNo;


        /// <summary>
        /// セルの左上隅に対する、画像の左上隅のオフセット (ピクセル)
        /// </summary>
        public int offsetX;


        /// <summary>
        /// セルの左上隅に対する、画像の左上隅のオフセット (ピクセル)
        /// </summary>
        public int offsetY;


        /// <summary>
        /// 画像の幅
        /// </summary>
        public int width;

        /// <summary>
        /// 画像の高さ
        /// </summary>
        public int height;
    }
}
