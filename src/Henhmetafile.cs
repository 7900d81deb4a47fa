/*
 * Owns a GDI enhanced metafile handle and deletes it through gdi32's DeleteEnhMetaFile when
 * disposed, and defines two EventArgs types that report progress as pages are saved. The wrapper
 * keeps the handle in one field, exposes it raw, and clears it to IntPtr.Zero once it is deleted.
 * Each progress argument carries the finished page number, the page total and a writable Stop
 * flag, and the image variant also carries the produced image.
 */
using System;
using System.Runtime.InteropServices;

namespace JalvoRia.ExcelCreator
{
	/// <summary>
	/// Takes ownership of the handle it is given: after Dispose the handle has been deleted and
	/// HENHMETAFILE returns IntPtr.Zero, so callers must neither delete nor draw with it
	/// afterwards.
	/// </summary>
	public class Henhmetafile : IDisposable
	{
		// ---------------------------------------------------------------------
		[DllImport("gdi32.dll", EntryPoint="DeleteEnhMetaFile")]
		private static extern bool DeleteEnhMetaFile(IntPtr hEnhMetaFile);

		// ---------------------------------------------------------------------
		protected bool disposed;

		/// <summary>
		/// IntPtr.Zero marks that no handle is held; Release relies on it to skip deletion, so
		/// Dispose does nothing for a wrapper made with the parameterless constructor.
		/// </summary>
		private IntPtr metafile;

		// ---------------------------------------------------------------------
		public Henhmetafile( )
		{
			this.metafile = IntPtr.Zero;
		}

		public Henhmetafile( IntPtr hEnhMetafile )
		{
			this.metafile = hEnhMetafile;
		}

		/// <summary>
		/// インスタンスによって占有されている全てのリソースを解放します。
		/// </summary>
		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// The disposed guard turns repeated Dispose calls into no-ops, and with disposing false
		/// the handle is not released.
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{
			if (!disposed)
			{
				if( disposing )
				{
					this.Release( );
				}
			}
			this.disposed = true;
		}

		/// <summary>
		/// Returns the handle without giving up ownership; it stays valid only until Dispose.
		/// </summary>
		public IntPtr HENHMETAFILE
		{
			get
			{
				return this.metafile;
			}
		}

		private void Release()
		{
			if( this.metafile != IntPtr.Zero )
			{
			    DeleteEnhMetaFile( this.metafile );

			    // Zeroing the field after deletion keeps a second Release from deleting the same
			    // handle again.
			    this.metafile = IntPtr.Zero;
			}

		}
	}


    /// <summary>
    /// PDF変換完了時のイベントハンドラが使うデータを提供します。
    /// </summary>
    public class PDFPageSavedEventArgs : EventArgs
    {
        private readonly int pageNumber;
        private readonly int totalPage;
        private bool stop;

        /// <summary>
        /// 経過情報のデータを使用して、<see cref="PDFPageSavedEventArgs"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="pageNumber">完了したページ</param>
        /// <param name="totalPage">pdfの総ページ</param>
        public PDFPageSavedEventArgs(int pageNumber, int totalPage)
        {
            this.pageNumber = pageNumber;
            this.totalPage = totalPage;
        }

        /// <summary>
        /// 完了したページを表します。
        /// </summary>
        public int PageNumber
        {
            get
            {
                return pageNumber;
            }
        }

        /// <summary>
        /// pdfの総ページを表します。
        /// </summary>
        public int TotalPage
        {
            get
            {
                return totalPage;
            }
        }

        /// <summary>
        /// Starts false and is only stored here; a handler sets it for the raising code to read.
        /// </summary>
        public bool Stop
        {
            get
            {
                return stop;
            }
            set
            {
                stop = value;
            }
        }
    }

    /// <summary>
    /// 画像変換完了時のイベントハンドラが使うデータを提供します。
    /// </summary>
    public class ImagePageSavedEventArgs : EventArgs
    {
        private readonly int pageNumber;
        private readonly int totalPage;
        private bool stop;
        /// <summary>
        /// Held by reference and not disposed by these arguments.
        /// </summary>
        private System.Drawing.Image image;

        /// <summary>
        /// 経過情報のデータを使用して、<see cref="ImagePageSavedEventArgs"/> クラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="pageNumber">完了したページ</param>
        /// <param name="totalPage">画像の総ページ</param>
        /// <param name="image">産まれた画像</param>
        public ImagePageSavedEventArgs(int pageNumber, int totalPage, System.Drawing.Image image)
        {
            this.pageNumber = pageNumber;
            this.totalPage = totalPage;
            this.image = image;
        }

        /// <summary>
        /// 完了したページを表します。
        /// </summary>
        public int PageNumber
        {
            get
            {
                return pageNumber;
            }
        }

        /// <summary>
        /// 画像の総ページを表します。
        /// </summary>
        public int TotalPage
        {
            get
            {
                return totalPage;
            }
        }

        public bool Stop
        {
            get
            {
                return stop;
            }
            set
            {
                stop = value;
            }
        }

        public System.Drawing.Image Image
        {
            get
            {
                return image;
            }
        }

    }
}
