/*
 * Converts a parsed .xls or .xlsx workbook into HTML table markup built with TableCreator. The
 * file and reader constructors pick XlsCore or XlsxCore and wrap a read-only Document. GetHtml,
 * GetHtmlArray and SaveAs load sheet data into Document.ViewData, lay each sheet out with a fresh
 * View, and pass a whole sheet or one page rectangle to CreateTable; GetHtmlPage instead works on
 * a ViewData handed in along with the (View, Document) constructor. CreateTable runs
 * WriteTableData, WriteImage, WriteDataValidation and WriteConditionalFormatting on one
 * TableCreator in that order, so later steps can override or delete what earlier ones set. The
 * setter properties are read during conversion, so they must be set before these calls, and the
 * patterns cache and tableSize are instance fields rewritten for every table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using JalvoRia.ExcelCreator.Xls;
using JalvoRia.ExcelCreator.Xlsx;
using JalvoRia.Html;
using System.Web;
using System.Threading;
using FontStyle = JalvoRia.Html.FontStyle;
using ValueType = JalvoRia.Html.ValueType;

namespace JalvoRia.ExcelCreator
{
    /// <summary>
	/// Provides a set of methods to create HTML tables from Excel documents for the web.
	/// </summary>
	public class HtmlCreator : IDisposable
	{
        /// <summary>
        /// Layout object bound to the document. GetHtml and GetHtmlArray replace it on each call,
        /// and WritePattern draws fill patterns through it, so CreateTable needs it set; for
        /// GetHtmlPage that means the (View, Document) constructor.
        /// </summary>
        private View view;
        /// <summary>
        /// Owns the loaded sheet data in ViewData and the record stream that the cell loops Seek
        /// and Read for attribute and text indexes; Dispose(bool) releases it.
        /// </summary>
        private Document document;
        /// <summary>
        /// The file and reader constructors set only one of the two readers. GetHtml and
        /// GetHtmlArray choose between them by document.ExcelFileType, so the unused one stays
        /// null, and the (View, Document) constructor leaves both null.
        /// </summary>
        private XlsCore xlsCore;
        private XlsxCore xlsxCore;
        /// <summary>
        /// Decides which cells get an explicit value type. 99 marks all cells and makes Formula the
        /// table default, 1 marks cells whose attribute fLocked is 0, 2 marks named cells, and 64
        /// marks page-relative cells with a column under 10 and a row under 15. Any nonzero value
        /// also makes CreateTable run WriteDataValidation.
        /// </summary>
        private int editMode;
        /// <summary>
        /// Maps a pattern key "fls-icvFore-icvBack" to its base64 BMP. WriteTableData creates the
        /// map and CreateTable clears it after each table, so a pattern's style rule is added once
        /// per table, and again for the next table.
        /// </summary>
        private Dictionary<string, string> patterns;
        protected bool disposed;
        /// <summary>
        /// When empty, images are embedded as data URLs; a virtual path makes WriteImage try to
        /// save files under the mapped server folder first.
        /// </summary>
        private string imagePath = "";
        /// <summary>
        /// Read only by GetHtmlArray in page mode and by GetHtmlPage, which wrap each page in
        /// header and footer tables when this is true.
        /// </summary>
        private bool showHeaderFooter = true;
        /// <summary>
        /// When false, WriteTableData skips hyperlink wrapping entirely.
        /// </summary>
        private bool hyperlinkEnabled = true;
        private Point limitCellPosition = new Point(-1, -1);
        private DocType docType = DocType.HTML5;
        private string title = "ExcelCreator 2016";
        /// <summary>
        /// Extra lines that SaveAs writes inside &lt;head&gt;, each followed by a newline;
        /// AddHeader replaces the whole list.
        /// </summary>
        private List<string> htmlHeader = new List<string>();
        /// <summary>
        /// URL prefix for the stylesheet and the scripts in SaveAs. SaveAs adds a trailing slash
        /// when one is missing and the path is longer than one character, and the change stays in
        /// this field.
        /// </summary>
        private string scriptPath = "./Scripts/";

		/// <summary>
		/// HtmlCreator コンストラクタ
		/// </summary>
		public HtmlCreator()
        {
        }

        /// <summary>
		/// HtmlCreator コンストラクタ
		/// </summary>
		public HtmlCreator(string fileName)
        {
            // Case-insensitive extension test: "Book.XLS" selects XlsCore, and every other
            // extension, including none, selects XlsxCore.
            bool xls = string.Compare(Path.GetExtension(fileName), ".xls", true) == 0;
            xlsCore = xls ? new XlsCore(fileName) : null;
            xlsxCore = xls ? null : new XlsxCore(fileName);
            document = new Document("HtmlCreator", StreamMode.ReadOnly);
            // ExcelFileType later chooses the reader, the color lookup in GetColorString and the
            // shape offset math in WriteImage, so it must agree with the reader created above.
            document.ExcelFileType = xls ? ExcelFileType.Excel2003 : ExcelFileType.Excel2007;
        }

        /// <summary>
		/// HtmlCreator コンストラクタ(XlsCore用)
		/// </summary>
		public HtmlCreator(XlsCore xlsCore)
        {
            this.xlsCore = xlsCore;
            document = new Document("HtmlCreator", StreamMode.ReadOnly);
            document.ExcelFileType = ExcelFileType.Excel2003;
        }

        /// <summary>
		/// HtmlCreator コンストラクタ(XlsxCore用)
		/// </summary>
		public HtmlCreator(XlsxCore xlsxCore)
        {
            this.xlsxCore = xlsxCore;
            document = new Document("HtmlCreator", StreamMode.ReadOnly);
            document.ExcelFileType = ExcelFileType.Excel2007;
        }

        /// <summary>
		/// HtmlCreator コンストラクタ(内部用)
		/// </summary>
		public HtmlCreator(View reportView, Document reportDocument)
        {
            // Takes a prepared view and document as they are. No reader is set, so of the
            // conversion methods only GetHtmlPage, which needs no loading, works with this
            // constructor.
            view = reportView;
            document = reportDocument;
        }

        /// <summary>
		/// HtmlCreator Destruct function.
		/// </summary>
		public void Dispose()
        {
            // Runs the release once and tells the garbage collector that no finalizer work is left
            // for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// 使用しているリソースを解放する。
        /// </summary>
        /// <param name="disposing">マネージリソースも解放する場合はtrue</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeat calls do nothing. Only the Document is released here;
            // this class does not dispose the readers.
            if (!disposed)
            {
                if (disposing && document != null)
                {
                    document.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
		/// HTML変換時のEditMode
		/// </summary>
		public int EditMode
        {
            set
            {
                editMode = value;
            }
        }
        /// <summary>
        /// Head templates for string.Format: {0} is the title, {1} the joined extra header lines
        /// and {2} the script path used in the stylesheet URL. SaveAs fills them in before it adds
        /// any missing trailing slash to scriptPath.
        /// </summary>
        private const string docType4 = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\n<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n<title>{0}</title>\n{1}<link rel=\"stylesheet\" type=\"text/css\" href=\"{2}ui/css/redmond/jquery-ui-1.10.0.custom.min.css\" />\n</head>\n";
        private const string docType5 = "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"UTF-8\">\n<title>{0}</title>\n{1}<link rel=\"stylesheet\" type=\"text/css\" href=\"{2}ui/css/redmond/jquery-ui-1.10.0.custom.min.css\" />\n</head>\n";
        /// <summary>
        /// {0} must end with a slash. Unlike GetScriptString, this set has no formula.js tag and no
        /// print code.
        /// </summary>
        private const string script = "<script type=\"text/javascript\" src=\"{0}jquery-1.9.0.min.js\"></script>\n<script type=\"text/javascript\" src=\"{0}ui/js/jquery-ui-1.10.0.custom.min.js\"></script>\n<script type=\"text/javascript\" src=\"{0}ui/i18n/jquery.ui.datepicker-ja.js\"></script>\n<script type=\"text/javascript\" src=\"{0}tablecreator.js\"></script>\n";
        private const string body = "<body>\n";
        private const string footer = "</body>\n</html>\n";
        /// <summary>
        /// Percentage applied with integer division to column widths, row heights, font sizes and
        /// image rectangles. For example, a 64px column becomes 96px at 150 and 21px at 33.
        /// </summary>
        private int tableScale = 100;
        /// <summary>
        /// Used as four margins, not as a rectangle. The CSS strings put Y at the top, Width at the
        /// right, Height at the bottom and X at the left, so the default is a 1px left margin.
        /// Table sizes and image offsets include these values.
        /// </summary>
        private Rectangle tableMargin = new Rectangle(1, 0, 0, 0);
        /// <summary>
        /// HTML変換時のテーブルの拡大率(%)
        /// </summary>
        public int TableScale { set { tableScale = value; } }
		/// <summary>
        /// HTML変換時のテーブルの要素サイズ
		/// </summary>
        public Size TableSize { get { return tableSize; } }
        /// <summary>
        /// Applied only when editMode is 2. Each Rectangle uses X and Y as the first cell and Width
        /// and Height as the last (inclusive) column and row; -1 in Width or Height limits the
        /// range to one column or row.
        /// </summary>
        private Rectangle[] namedCells;
		/// <summary>
		/// HTML変換時のテーブルのマージン
		/// </summary>
        public Rectangle TableMargin { set { tableMargin = value; } }
        /// <summary>
        /// GetDateFormat picks the pattern from this value: 1 and 2 choose their own forms, and any
        /// other value gives the slash form.
        /// </summary>
        private int dateFormat;
		/// <summary>
		/// HTML変換時のデフォルトの日付のフォーマット
		/// </summary>
        public int DateFomart { set { dateFormat = value; } }
        /// <summary>
        /// 入力セルとして扱うセル範囲
        /// </summary>
        public Rectangle[] NamedCells { set { namedCells = value; } }
        /// <summary>
        /// When non-empty, GetHtml loads these sheets along with the active one. Every loaded sheet
        /// other than the active one is then attached to the table as JSON reference data.
        /// </summary>
        private string[] refSheets;
		/// <summary>
		/// 参照するシート名
		/// </summary>
        public string[] RefSheets { set { refSheets = value; } }

        #region メソッド
		/// <summary>
		/// HTML変換に使用する追加のHTMLヘッダーを登録する。
		/// </summary>
		/// <param name="header">変換のHTMLの&lt;head&gt;と&lt;/head&gt;の間</param>
        public void AddHeader(IList<string> header)
        {
            // Copies the items, so later changes to the caller's list do not reach the output; a
            // null argument throws from the List constructor.
            htmlHeader = new List<string>(header);
        }

        /// <summary>
        /// Only a positive value overrides each sheet's scale, and only in GetHtml; GetHtmlArray
        /// and GetHtmlPage ignore it.
        /// </summary>
        private int pageZoom;
        /// <summary>
		/// 書式情報ではなく引数pageZoomで指定された倍率を使って表を作成する。書式情報の倍率を無視して表を生成したい場合に使用する。
		/// </summary>
		/// <param name="pageZoom">拡大倍率(指定しないか0を指定した場合には未指定として書式情報の拡大倍率を優先して扱われます)</param>
        public int PageZoom { set { pageZoom = value; } }
        /// <summary>
        /// Passed to document.ApplyFormula at the start of GetHtml; GetHtmlArray does not apply it.
        /// </summary>
        private bool reCalcValue;
        /// <summary>
		/// 関数やハイパーリンクやマクロ等のEXCELの表示で数式が結果表示で簡略化されている場合は演算結果が正しく表示されないので、ReCalcValue=trueを指定することで、EXCELの演算結果が正しく表示される。
		/// </summary>
        public bool ReCalcValue { set { reCalcValue = value; } }
        /// <summary>
        /// Color.Empty turns off the background change for invalid formulas; any other color is
        /// written as #RRGGBB with the alpha dropped.
        /// </summary>
        private Color errorFormulaCellColor = Color.Gray;
		/// <summary>
		/// 計算式がエラーのセルの背景色
		/// </summary>
        public Color ErrorFormulaCellColor { set { errorFormulaCellColor = value; } }

        /// <summary>
		/// 画像の保存先パス
		/// </summary>
        public string ImagePath
        {
            set { imagePath = value; }
        }
        /// <summary>
		/// HTMLドキュメントのDOCTYPE
		/// </summary>
        public DocType DocType { set { docType = value; } }
        /// <summary>
		/// ScriptのPath
		/// </summary>
        public string ScriptPath { set { scriptPath = value; } }
        /// <summary>
		/// HTMLドキュメントのタイトル
		/// </summary>
        public string HtmlTitle { set { title = value; } }
        internal bool ShowHeaderFooter { set { showHeaderFooter = value; } }
		internal bool HyperlinkEnabled { set { hyperlinkEnabled = value; } }
		#endregion

        #region Html文字列作成メソッド
        /// <summary>
        /// HTMLを生成するために必要なスクリプトのタグ文字列を取得する。
        /// </summary>
        /// <param name="scriptPath">必要ライブラリ/tablecreator.jsが存在しているディレクトリ</param>
        /// <param name="printCode">印刷機能を使用する場合にdocument.onloadを追加するかどうか</param>
        /// <returns></returns>
        public string GetScriptString(string scriptPath, bool printCode)
        {
            // The path must be non-empty, because its last character is read directly. A missing
            // trailing slash is added before the URLs are built, and the tags are written in the
            // order the scripts should load.
            string resultString = "";
            if (scriptPath[scriptPath.Length - 1] != '/')
            {
                scriptPath += "/";
            }
            resultString += "<script type=\"text/javascript\" src=\"" + scriptPath + "jquery-1.9.0.min.js\"></script>\n";
            resultString += "<script type=\"text/javascript\" src=\"" + scriptPath + "ui/js/jquery-ui-1.10.0.custom.min.js\"></script>\n";
            resultString += "<script type=\"text/javascript\" src=\"" + scriptPath + "ui/i18n/jquery.ui.datepicker-ja.js\"></script>\n";
            // formula.js is loaded only here; the page that SaveAs writes has no tag for it.
            resultString += "<script type=\"text/javascript\" src=\"" + scriptPath + "formula.js\"></script>\n";
            resultString += "<script type=\"text/javascript\" src=\"" + scriptPath + "tablecreator.js\"></script>\n";
            // With printCode, the page takes focus and opens the print dialog once it has loaded.
            if (printCode==true)
            {
                resultString += "<script type=\"text/javascript\">\n";
                resultString += "window.onload = function(){\n";
                resultString += "\tfocus();\n";
                resultString += "\tprint();\n";
                resultString += "\t}\n";
                resultString += "</script>\n";
            }
            return resultString;

        }
        /// <summary>
        /// 何も表示していないデフォルトのテーブルタグ文字列を取得する。
        /// </summary>
        /// <returns>デフォルトのテーブルタグ文字列を取得する。</returns>
        public string GetDefaultHtml()
        {
            // Same as GetDefaultHtml(10, 10): nine lettered columns and nine numbered rows around
            // an empty grid.
            return GetDefaultHtml(10, 10);
        }
        /// <summary>
        /// 指定した大きさの未入力データのテーブルタグの文字列を生成する。
        /// </summary>
        /// <param name="col">横幅</param>
        /// <param name="row">縦幅</param>
        /// <returns>テーブルタグの文字列</returns>
        public string GetDefaultHtml(int col, int row)
        {
            // Row 0 holds the column letters and column 0 holds the row numbers. A col by row
            // table therefore has col-1 lettered and row-1 numbered headings around empty cells,
            // styled with fixed sizes, borders and a grey heading background.
            TableCreator table = new TableCreator("excelcreator", col, row, 1, 0, 1, 0);
            table.SetColWidth(SelectMethod.All, TableZone.All, 0, 0, 0, "72px");
            table.SetColWidth(SelectMethod.DataRow, TableZone.All, 0, 0, 0, "30px");
            table.SetRowHeight(SelectMethod.All, TableZone.All, 0, 0, 0, "30px");
            table.SetBorder(SelectMethod.All, TableZone.All, 0, 0, 0, "1px", "#E1E8F0", BorderStyle.Solid);
            table.SetFont(SelectMethod.All, TableZone.All, 0, 0, 0, FontStyle.Normal, FontVariant.Normal, FontWeight.Normal, "14px", null, "ＭＳ Ｐ ゴシック");

            table.SetBackGroundColor(SelectMethod.DataColumn, TableZone.All, 0, 0, 0, "#DFE3E8");
            table.SetBorder(SelectMethod.DataColumn, TableZone.All, 0, 0, 0, "1px", "#9EB6CE", BorderStyle.Solid);
            table.SetTextAlign(SelectMethod.DataColumn, TableZone.All, 0, 0, 0, TextAlign.Center);
            
            for (int i = 1; i < col; i++)
            {
                // Each heading is one ASCII byte counted from 'A': i = 1 gives A and i = 26 gives
                // Z. Only col values up to 27 keep the headings within A to Z.
                table.SetCellValue(SelectMethod.Format, TableZone.All, 0, i, 0, Encoding.UTF8.GetString(new byte[] { (byte)('A' + i - 1) }));
            }

            table.SetBackGroundColor(SelectMethod.DataRow, TableZone.All, 0, 0, 0, "#DFE3E8");
            table.SetBorder(SelectMethod.DataRow, TableZone.All, 0, 0, 0, "1px", "#AAAAAA", BorderStyle.Solid);
            table.SetTextAlign(SelectMethod.DataRow, TableZone.All, 0, 0, 0, TextAlign.Center);

            for (int i = 1; i < row; i++)
            {
                // Row headings use the plain index, 1 to row-1.
                table.SetCellValue(SelectMethod.Format, TableZone.All, 0, 0, i, i.ToString());
            }
            return table.GetHTML(0, 0, false, true);
        }
        #endregion

        #region SaveAs
        /// <summary>
        /// 変換したExcelドキュメントを指定したファイルにHTML形式で保存する。
        /// </summary>
        /// <param name="fileName">HTML形式で出力するファイル名</param>
        /// <returns>エラーNo</returns>
        public ErrorNo SaveAs(string fileName)
        {
            // Errors while opening become error codes instead of exceptions. ArgumentException,
            // for example from an empty or malformed path, gives NoFileName; any other failure,
            // such as a missing folder or denied access, gives NoProperPtr. FileMode.Create
            // truncates an existing file.
            FileStream fs = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Create);
            }
            catch (ArgumentException)
            {
                return ErrorNo.NoFileName;
            }
            catch
            {
                return ErrorNo.NoProperPtr;
            }
            // The file is closed even when the conversion throws.
            using (fs)
            {
                return SaveAs(fs);
            }
        }
        /// <summary>
        /// 変換したExcelドキュメントを指定したストリームにHTML形式で保存する。
        /// </summary>
        /// <param name="stream">HTML形式で保存するストリーム</param>
        /// <returns>エラーNo</returns>
        public ErrorNo SaveAs(Stream stream)
        {
            // A null stream returns NoProperPtr rather than throwing.
            if (stream == null)
            {
                return ErrorNo.NoProperPtr;
            }
            // A StreamWriter created without an encoding writes UTF-8 without a byte order mark,
            // which matches the charset in the head templates. Closing the writer at the end also
            // closes the stream passed in.
            StreamWriter sw = new StreamWriter(stream);

            StringBuilder headerString = new StringBuilder("");

            //Htmlヘッダ部の構築
            foreach (string meta in htmlHeader)
            {
                headerString.Append(meta);
                headerString.Append("\n");
            }
            //DOCTYPE本体の生成
            switch (docType)
            {
                case DocType.HTML4:
                    sw.Write(string.Format(docType4, title, headerString, scriptPath));
                    break;
                case DocType.HTML5:
                    sw.Write(string.Format(docType5, title, headerString, scriptPath));
                    break;
            }
            //HtmlTableCreatorライブラリのScript読み込みタグ
            if (scriptPath.Length > 1 && scriptPath[scriptPath.Length - 1] != '/')
            {
                scriptPath += "/";
            }
            sw.Write(string.Format(script, scriptPath));

            //BODYの開始タグ
            sw.Write(body);

            // The body is a single table from GetHtml with the fixed id excelcreator. The saved
            // page therefore shows one sheet and needs a reader set by the file or reader
            // constructors.
            sw.Write(GetHtml("excelcreator"));

            //終了タグ
            sw.Write(footer);

            sw.Close();
            return ErrorNo.Success;
        }

        /// <summary>
        /// Excelドキュメントを変換したHTML文字列を取得する。
        /// </summary>
        /// <param name="tableName">テーブルタグのID</param>
        /// <returns>変換したExcelドキュメントのHTML文字列</returns>
        public string GetHtml(string tableName)
        {
            // Set before the load below, which is where the cells are read.
            document.ApplyFormula = reCalcValue;

            view = new View();
            // 96 DPI matches the point-to-pixel factor used in GetFontSize.
            view.SetDpi(96, 96);
            view.Document = document;

            int count = 0;
            string sheetName = "";
            // The reader's SheetName names the sheet to render; the loops below compare the loaded
            // entries with it case-insensitively.
            if (document.ExcelFileType == ExcelFileType.Excel2007)
            {
                sheetName = xlsxCore.SheetName;
                if (refSheets == null || refSheets.Length == 0)
                {
                    // Returns the number of ViewData entries loaded; a count of zero ends the
                    // method with an empty string.
                    count = document.SetViewData(xlsxCore);
                }
                else
                {
                    // The overload that takes refSheets loads the listed sheets as well, so count
                    // can exceed one, and the entries are told apart by sheetName below.
                    count = document.SetViewData(xlsxCore, true, 0, refSheets);
                }
            }
            else
            {
                sheetName = xlsCore.SheetName;
                if (refSheets == null || refSheets.Length == 0)
                {
                    count = document.SetViewData(xlsCore);
                }
                else
                {
                    count = document.SetViewData(xlsCore, true, 0, refSheets);
                }
            }
            document.Close();

            if (count == 0)
            {
                return "";
            }

            List<PageData> overflowCells = null;

            string resultTable = "";
            List<RefSheetData> referenceSheets = null;
            // Reference JSON is built before the main table so that CreateTable can attach it.
            // Entries named like the active sheet are skipped, and so is any sheet whose JSON
            // comes back empty, as happens for a sheet with no columns and no rows.
            if (refSheets != null && refSheets.Length > 0)
            {
                referenceSheets = new List<RefSheetData>();
                for (int i = 0; i < count; i++)
                {
                    if (string.Compare(sheetName, document.ViewData[i].sheetName, true) != 0)
                    {
                        string json = CreateJsonFromValue(document.ViewData[i]);
                        if (string.IsNullOrEmpty(json) == false)
                        {
                            RefSheetData refSheetData = new RefSheetData();
                            refSheetData.sheetName = document.ViewData[i].sheetName;
                            refSheetData.sheetData = json;
                            referenceSheets.Add(refSheetData);
                        }
                    }
                }
            }
            for (int i = 0; i < count; i++)
            {
                // Renders the first entry that is the active sheet, or simply the first entry when
                // RefSheets is not set, and then stops. If no entry matches, the result stays
                // empty.
                if (string.Compare(sheetName, document.ViewData[i].sheetName, true) == 0 || refSheets == null || refSheets.Length == 0)
                {
                    //拡大倍率
                    if (pageZoom > 0)
                    {
                        // The override replaces the entry's scale, which feeds font sizes and
                        // image offsets. For example, pageZoom 150 with an 11pt default font and
                        // tableScale 100 gives (int)(16.5 * 100 * 96 / 7200) = 22px.
                        document.ViewData[i].scale = pageZoom;
                    }

                    // MakeItem runs on an entry before CreateTable uses it, as in GetHtmlArray.
                    // overflowCells is passed by ref, and in GetHtmlArray it carries over from one
                    // sheet to the next.
                    view.MakeItem(document.ViewData[i], i, ref overflowCells);

                    resultTable = CreateTable(tableName, document.ViewData[i], referenceSheets);
                    break;
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Excelのデータを分解したHTML文字列の配列を取得する。<see cref="GetHtmlArray(string, int, bool)"/> HtmlArrayメソッドを参照して下さい。
        /// </summary>
        /// <param name="tableName">テーブルタグのID</param>
        /// <returns>変換したExcelドキュメントのHTML文字列の配列</returns>
        /// <remarks>sheetOffset:0 pageMode:正しい</remarks>
        public List<string> GetHtmlArray(string tableName)
        {
            // Starts at sheet offset 0 and returns one string per page.
            return GetHtmlArray(tableName, 0, true);
        }
        /// <summary>
        /// Excelドキュメントを変換したHTML文字列の配列を取得する。
        /// </summary>
        /// <param name="tableName">テーブルタグのID</param>
        /// <param name="sheetOffset">変換の開始ページ位置</param>
        /// <param name="pageMode">指定した値が正しい場合には[ページ通し]単位のテーブル文字列の配列、指定した値が正しくない場合ファイルのシート単位のテーブル文字列の配列</param>
        /// <returns>変換したExcelドキュメントのHTML文字列の配列</returns>
        public List<string> GetHtmlArray(string tableName, int sheetOffset, bool pageMode)
        {
            // Unlike GetHtml, this method does not apply ApplyFormula, RefSheets or PageZoom, and
            // it converts every loaded sheet rather than only the active one.
            view = new View();
            view.SetDpi(96, 96);
            view.Document = document;

            int count = 0;
            if (document.ExcelFileType == ExcelFileType.Excel2007)
            {
                count = document.SetViewData(xlsxCore, true, sheetOffset);
            }
            else
            {
                count = document.SetViewData(xlsCore, true, sheetOffset);
            }
            document.Close();

            // A count of 0 returns an empty list, not null.
            if (count == 0)
            {
                return new List<string>();
            }

            List<PageData> overflowCells = null;

            List<string> resultTables = new List<string>();
            for (int i = 0; i < count; i++)
            {
                view.MakeItem(document.ViewData[i], i, ref overflowCells);
                // Ids are built per sheet and page: tableName "t" gives "t_S0" for the first sheet
                // and "t_S0_P1" for its second page. Header and footer ids come from "t_S0" alone,
                // so every page of a sheet repeats "t_S0_header" and "t_S0_footer".
                string strTmpName = tableName + "_S" + i.ToString();

                if (pageMode)
                {
                    // Each pageRect holds the first column and row in X and Y and the last
                    // (inclusive) column and row in Width and Height; these are not sizes.
                    for (int j = 0; j < document.ViewData[i].pageRectCount; j++)
                    {
                        string resultTable = CreateTable(strTmpName + "_P" + j.ToString(), document.ViewData[i], document.ViewData[i].pageRect[j]);
                        if (showHeaderFooter)
                        {
                            // The page numbers passed to the header and footer are 1-based, and
                            // the total is the sheet's page count. For example, the third of five
                            // pages passes 3 and 5.
                            List<string> headerFooterTables = CreateHeaderFooter(strTmpName, document.ViewData[i], document.ViewData[i].pageRect[j], j + 1, document.ViewData[i].pageRectCount);

                            resultTable = headerFooterTables[0] + resultTable + headerFooterTables[1];
                        }
                        resultTables.Add(resultTable);
                    }
                }
                else
                {
                    //シート単位
                    string resultTable = CreateTable(strTmpName, document.ViewData[i]);
                    // Sheet mode renders the whole sheet as one table, with no header or footer.
                    resultTables.Add(resultTable);
                }
            }
            return resultTables;
        }
        #region WebPage HTML

        /// <summary>
        /// Webページ用のページ属性情報
        /// <para>[使用法]: <c>"&lt;!--AdvPaperAttribute:"</c> + json + <c>"--&gt;\n"</c></para>
        /// </summary>
        [Serializable]
        [DataContract]
        private class WebPagesAttribute
        {
            /// <summary>
            /// 印刷用紙名
            /// </summary>
            [DataMember]
            public string PaperName;
            /// <summary>
            /// 印刷用紙サイズ(単位:mm)
            /// </summary>
            [DataMember]
            public SizeF PaperSize; //mm
            /// <summary>
            /// 印刷用紙向き(0 or 1)
            /// </summary>
            [DataMember]
            public int Orientation;
        }

        /// <summary>
        /// ページ単位のテーブル文字列配列を取得する。
        /// </summary>
        /// <param name="viewData">ビューデータ</param>
        /// <param name="tableName">テーブルタグのID</param>
        /// <param name="pageMode">指定した値が正しい場合には[ページ通し]単位のテーブル文字列の配列、指定した値が正しくない場合ファイルのシート単位のテーブル文字列の配列</param>
        /// <param name="pageNo">ページ番号</param>
        /// <param name="totalPage">総ページ数</param>
        /// <returns>ページ単位のテーブル文字列</returns>
        public List<string> GetHtmlPage(ViewData viewData, string tableName, bool pageMode, int pageNo, int totalPage)
        {
            // Works on a ViewData passed in rather than on loaded data, so it fits the (View,
            // Document) constructor. pageNo is the number of the first page, and page j is
            // numbered pageNo + j in its header and footer. All tables from one call share the id
            // tableName_P{pageNo}.
            List<string> ret = new List<string>();

            string strTmpName = tableName + "_P" + pageNo.ToString();
            if (pageMode)
            {
                for (int j = 0; j < viewData.pageRectCount; j++)
                {
                    string resultTable = CreateTable(strTmpName, viewData, viewData.pageRect[j]);
                    if (showHeaderFooter)
                    {
                        List<string> headerFooterTables = CreateHeaderFooter(strTmpName, viewData, viewData.pageRect[j], pageNo + j, totalPage);
                        resultTable = headerFooterTables[0] + resultTable + headerFooterTables[1];
                    }
                    // Only the first string of the returned list gets the comment holding the
                    // paper name, size and orientation.
                    if (ret.Count == 0)
                    {
                        WebPagesAttribute attr = new WebPagesAttribute();
                        attr.PaperSize = new SizeF((float)viewData.paperWidth, (float)viewData.paperHeight);
                        attr.PaperName = viewData.paperName;
                        attr.Orientation = viewData.orientation;
                        string str = "";
                        // DataContractJsonSerializer writes the WebPagesAttribute as UTF-8 JSON
                        // bytes, which are decoded back into a string for the comment; only the
                        // members marked DataMember are written.
                        var serializer = new DataContractJsonSerializer(typeof(WebPagesAttribute));
                        using (var ms = new MemoryStream())
                        {
                            serializer.WriteObject(ms, attr);
                            str = Encoding.UTF8.GetString(ms.ToArray());
                        }
                        //ページ属性をHTMLに埋め込む
                        str = "<!--AdvPaperAttribute:" + str + "-->\n";
                        resultTable = str + resultTable;
                    }
                    ret.Add(resultTable);
                }
            }
            else
            {
                //シート単位
                string resultTable = CreateTable(strTmpName, viewData);
                // Sheet mode returns a single table with no attribute comment.
                ret.Add(resultTable);
            }
            return ret;
        }
        #endregion
        #endregion

        #region 内部メソッド
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Point LimitCellPosition
        {
            set
            {
                // An X or Y below -1 is ignored without error, while -1 passes through. The value
                // goes straight to the document, so this needs a constructor that set one.
                if (value.X < -1 || value.Y < -1)
                {
                    return;
                }
                document.LimitCellPosition = value;
            }
        }

        /// <summary>
        /// Returns the header first, then the footer. The width mirrors the page table's columns,
        /// counting each scaled column plus 1px: columns of 64 and 80 at tableScale 100 give 65 +
        /// 81 = 146.
        /// </summary>
        private List<string> CreateHeaderFooter(string tableName, ViewData viewData, Rectangle pageRect, int current, int all)
        {
            List<string> ret = new List<string>();
            int tableWidth = 0;
            for (int i = pageRect.X; i <= pageRect.Width; i++)
            {
                int colWidth = viewData.cellWidth[i] * tableScale / 100;
                tableWidth += colWidth + 1;
            }
            string headerTable = CreateHeaderFooterTable(tableName + "_header", viewData, pageRect, current, all, viewData.headerString, tableWidth);
            string footerTable = CreateHeaderFooterTable(tableName + "_footer", viewData, pageRect, current, all, viewData.footerString, tableWidth);

            ret.Add(headerTable);
            ret.Add(footerTable);
            return ret;
        }
        /// <summary>
        /// Builds a one-row table of three sections aligned left, centre and right. Each section is
        /// a third of tableWidth by integer division, so 146 gives 48px columns, and the sections
        /// are filled from the header or footer string.
        /// </summary>
        private string CreateHeaderFooterTable(string tableName, ViewData viewData, Rectangle pageRect, int current, int all, string sourceString, int tableWidth)
        {
            TableCreator table = new TableCreator(tableName, 3, 1, 0, 0, 0, 0);
            int width = tableWidth / 3;
            for (int i = 0; i < 3; i++)
            {
                table.SetColWidth(SelectMethod.DataRow, TableZone.All, 0, i, 0, width.ToString() + "px");
                TextAlign align = TextAlign.Left;
                switch (i)
                {
                    case 0:
                        align = TextAlign.Left;
                        break;
                    case 1:
                        align = TextAlign.Center;
                        break;
                    case 2:
                        align = TextAlign.Right;
                        break;
                }
                table.SetTextAlign(SelectMethod.Format, TableZone.All, 0, i, 0, align);
                table.SetVerticalAlign(SelectMethod.Format, TableZone.All, 0, i, 0, VerticalAlign.Top);
            }

            table.SetStyle(SelectMethod.All, TableZone.All, 0, 0, 0, "margin", string.Format("{0}px {1}px {2}px {3}px", tableMargin.Y, tableMargin.Width, tableMargin.Height, tableMargin.X), false);
            tableWidth += tableMargin.X + tableMargin.Width;

            for (int i = 0; i < 3; i++)
            {
                string val = "";
                string classname = "";
                // FormatHeaderFooterString returns the text runs for section i, using the current
                // and total page numbers and the sheet name; a null or empty result leaves the
                // section without a value.
                TextInfo[] textInfo = Format.FormatHeaderFooterString(sourceString, i, current, all, viewData.sheetName);
                if (textInfo != null && textInfo.Length > 0)
                {
                    for (int j = 0; j < textInfo.Length; j++)
                    {
                        if (textInfo[j] != null)
                        {
                            // Only the first non-null run styles the section. Its font color
                            // string becomes a class, and its font, with the sheet's default size
                            // and name filling any gaps, becomes the section font; later runs only
                            // add text.
                            if (classname == "")
                            {
                                classname = GetDefinedColorString(textInfo[j].fontColor);
                                table.SetClass(SelectMethod.Format, TableZone.All, 0, i, 0, classname, true);

                                //未指定の場合には、シートのデフォルトフォントをセットする
                                if (textInfo[j].fontPoint == 0.0)
                                {
                                    textInfo[j].fontPoint = viewData.defFontPoint;
                                }
                                if (textInfo[j].fontName == null)
                                {
                                    textInfo[j].fontName = viewData.defFontName;
                                }

                                // The font size follows both the sheet scale and tableScale. For
                                // example, a 10pt run at scale 100 and tableScale 100 gives 13px.
                                table.SetFont(SelectMethod.Format, TableZone.All, 0, i, 0, GetFontStyle(textInfo[j].fontStyle), FontVariant.Normal, GetFontWeight(textInfo[j].fontStyle), GetFontSize(textInfo[j].fontPoint * viewData.scale / 100.0, tableScale), null, textInfo[j].fontName);

                                // Decoration code: 1 for an underline flag, plus 2 when the style
                                // value, after removing 16 and 8 if present, lies in 4 to 7. For
                                // example, style 21 gives 21 - 16 = 5, so with an underline the
                                // code is 3 and the under-through class is used.
                                int uline = 0;
                                if (textInfo[j].fontULine != 0)
                                {
                                    uline = 1;
                                }
                                int fontStyle = textInfo[j].fontStyle;
                                if (fontStyle >= 16)
                                {
                                    fontStyle -= 16;
                                }
                                if (fontStyle >= 8)
                                {
                                    fontStyle -= 8;
                                }
                                if (fontStyle >= 4 && fontStyle <= 7)
                                {
                                    uline += 2;
                                }
                                switch (uline)
                                {
                                    case 1:
                                        table.AddStyleSheet(".underline", "text-decoration", "underline");
                                        table.SetClass(SelectMethod.Format, TableZone.All, 0, i, 0, "underline", true);
                                        break;
                                    case 2:
                                        table.AddStyleSheet(".line-through", "text-decoration", "line-through");
                                        table.SetClass(SelectMethod.Format, TableZone.All, 0, i, 0, "line-through", true);
                                        break;
                                    case 3:
                                        table.AddStyleSheet(".under-through", "text-decoration", "underline line-through");
                                        table.SetClass(SelectMethod.Format, TableZone.All, 0, i, 0, "under-through", true);
                                        break;
                                }
                            }

                            // Backslashes are shown as ¥, and \x0004 characters are removed before
                            // encoding.
                            string headerFooterString = textInfo[j].text.Replace("\\", "¥");
                            if (headerFooterString.IndexOf("\x0004") >= 0)
                            {
                                headerFooterString = headerFooterString.Replace("\x0004", "");
                            }
                            // HtmlEncode runs before the space and line-break replacements, so the
                            // inserted &nbsp; and <BR> stay as markup.
                            headerFooterString = HttpUtility.HtmlEncode(headerFooterString);
                            if (headerFooterString.IndexOf(" ") >= 0)
                            {
                                // &nbsp; keeps runs of spaces that HTML would otherwise collapse.
                                headerFooterString = headerFooterString.Replace(" ", "&nbsp;");
                            }
                            if (headerFooterString.IndexOf("\r\n") >= 0)
                            {
                                headerFooterString = headerFooterString.Replace("\r\n", "<BR>");
                            }
                            if (headerFooterString.IndexOf("\n") >= 0)
                            {
                                headerFooterString = headerFooterString.Replace("\n", "<BR>");
                            }
                            // Each run after the first starts on a new line.
                            if (j > 0)
                            {
                                headerFooterString = "<BR>" + headerFooterString;
                            }
                            val += headerFooterString;
                        }
                    }
                    // Set only when the section had runs.
                    table.SetCellValue(SelectMethod.Format, TableZone.All, 0, i, 0, val);
                }
            }
            return table.GetHTML(0, 0, false, true);
        }
        /// <summary>
        /// Renders the first loaded sheet over its whole cell range; returns "" when no data is
        /// loaded.
        /// </summary>
        private string CreateTable(string tableName)
        {
            if (document == null || document.ViewData == null || document.ViewData.Count == 0)
            {
                return "";
            }
            ViewData viewData = document.ViewData[0];

            return CreateTable(tableName, viewData, new Rectangle(0, 0, viewData.cellWidth.Length - 1, viewData.cellHeight.Length - 1));
        }
        /// <summary>
        /// The whole-sheet rectangle uses last indices, so 5 columns and 3 rows give (0, 0, 4, 2).
        /// The result is empty only when both arrays are empty.
        /// </summary>
        private string CreateTable(string tableName, ViewData viewData)
        {
            if (viewData.cellWidth.Length == 0 && viewData.cellHeight.Length == 0)
            {
                return "";
            }
            return CreateTable(tableName, viewData, new Rectangle(0, 0, viewData.cellWidth.Length - 1, viewData.cellHeight.Length - 1));
        }
        /// <summary>
        /// Same as the whole-sheet overload, but passes the reference sheet data on to the table.
        /// </summary>
        private string CreateTable(string tableName, ViewData viewData, List<RefSheetData> refSheets)
        {
            if (viewData.cellWidth.Length == 0 && viewData.cellHeight.Length == 0)
            {
                return "";
            }
            return CreateTable(tableName, viewData, new Rectangle(0, 0, viewData.cellWidth.Length - 1, viewData.cellHeight.Length - 1), refSheets);
        }
        private string CreateTable(string tableName, ViewData viewData, Rectangle pageRect)
        {
            return CreateTable(tableName, viewData, pageRect, null);
        }
        private string CreateTable(string tableName, ViewData viewData, Rectangle pageRect, List<RefSheetData> refSheets)
        {
            if (viewData.cellWidth.Length == 0 && viewData.cellHeight.Length == 0)
            {
                return "";
            }
            // The counts come from inclusive bounds: pageRect (2, 3, 5, 10) gives a table of 4
            // columns and 8 rows.
            TableCreator table = new TableCreator(tableName, pageRect.Width - pageRect.X + 1, pageRect.Height - pageRect.Y + 1, 0, 0, 0, 0);

            // WriteTableData must run first, because it creates the patterns cache that later
            // steps and the Clear below use. Its size result is kept in tableSize for the
            // TableSize property.
            tableSize = WriteTableData(table, viewData, pageRect);
            if (refSheets != null && refSheets.Count > 0)
            {
                foreach (RefSheetData sheet in refSheets)
                {
                    // Each reference sheet is attached under its sheet name together with its JSON
                    // grid.
                    table.AddReferenceVariable(sheet.sheetName, sheet.sheetData);
                }
            }
            // Images come next, then validation (only with a nonzero editMode), then conditional
            // formatting. Conditional formatting can delete borders, fills and classes that
            // earlier steps set, so it has to stay last.
            WriteImage(table, viewData, tableName, pageRect);
            if (this.editMode != 0)
            {
                WriteDataValidation(table, viewData, pageRect);
            }
            if (viewData.conditionalFormattings != null && viewData.conditionalFormattings.Length > 0)
            {
                WriteConditionalFormatting(table, viewData, pageRect);
            }
            // Clearing the cache means that a pattern reused by the next table is drawn again and
            // its style rule added again for that table.
            patterns.Clear();
            return table.GetHTML(0, 0, false, true);
        }
        /// <summary>
        /// Pixel size of the last table built, margins included; in GetHtmlArray it reflects only
        /// the final page.
        /// </summary>
        Size tableSize = new Size(0, 0);

        /// <summary>
        /// Fills the table for one page rectangle and returns its pixel size: the scaled column
        /// widths summed with the left and right margins, and the scaled row heights summed with
        /// the top and bottom margins.
        /// </summary>
        private Size WriteTableData(TableCreator tableCreator, ViewData viewData, Rectangle pageRect)
        {
            if (editMode == 99)
            {
                // Edit mode 99 makes Formula the default type for every cell, before the per-cell
                // types set below.
                tableCreator.SetValueType(SelectMethod.All, TableZone.All, 0, 0, 0, ValueType.Formula);
            }

            int tableTotalWidth = 0;
            int tableTotalHeight = 0;
            //列幅
            for (int i = pageRect.X; i <= pageRect.Width; i++)
            {
                // Each column is scaled on its own, so rounding loss adds up. For example, three
                // 33px columns at tableScale 150 give 49px each, 147px in total rather than 148px.
                int colWidth = viewData.cellWidth[i] * tableScale / 100;
                tableCreator.SetColWidth(SelectMethod.DataRow, TableZone.All, 0, i - pageRect.X, 0, colWidth.ToString() + "px");
                tableTotalWidth += colWidth;
            }
            //行高
            for (int i = pageRect.Y; i <= pageRect.Height; i++)
            {
                int rowHeight = viewData.cellHeight[i] * tableScale / 100;
                // A row that scales to 0 is hidden rather than sized; a 1px row at tableScale 50
                // also becomes 0 and is hidden.
                if (rowHeight == 0)
                {
                    //行を非表示とする
                    tableCreator.SetStyle(SelectMethod.DataColumn, TableZone.All, 0, 0, i - pageRect.Y, "display", "none", false);
                }
                else
                {
                    //行を表示とする
                    tableCreator.SetRowHeight(SelectMethod.DataColumn, TableZone.All, 0, 0, i - pageRect.Y, rowHeight.ToString() + "px");
                }
                tableTotalHeight += rowHeight;
            }

            //セル結合
            if (viewData.mergeRectArray != null)
            {
                foreach (Rectangle rect in viewData.mergeRectArray)
                {
                    // A merge that overlaps the page at all is clipped to it, shifted to page
                    // indices and turned into a start plus a span. For example, merge (3, 2, 6, 4)
                    // on page (5, 0, 20, 40) becomes (0, 2, 1, 4): a merge 2 columns wide and 3
                    // rows high at column 0.
                    if (rect.X <= pageRect.Width && rect.Y <= pageRect.Height
                        && rect.Width >= pageRect.X && rect.Height >= pageRect.Y)
                    {
                        Rectangle relativeRect = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                        if (relativeRect.X < pageRect.X)
                            relativeRect.X = pageRect.X;
                        if (relativeRect.Y < pageRect.Y)
                            relativeRect.Y = pageRect.Y;
                        if (relativeRect.Width > pageRect.Width)
                            relativeRect.Width = pageRect.Width;
                        if (relativeRect.Height > pageRect.Height)
                            relativeRect.Height = pageRect.Height;

                        relativeRect.X -= pageRect.X;
                        relativeRect.Width -= pageRect.X;
                        relativeRect.Y -= pageRect.Y;
                        relativeRect.Height -= pageRect.Y;

                        // A merge that ConbineCell rejects is ignored, and the next one is tried.
                        try
                        {
                            tableCreator.ConbineCell(relativeRect.X, relativeRect.Y, relativeRect.Width - relativeRect.X + 1, relativeRect.Height - relativeRect.Y + 1);
                        }
                        catch
                        {
                        }
                    }
                }
            }

            // The margin order is top, right, bottom, left, taken from Y, Width, Height and X.
            tableCreator.SetStyle(SelectMethod.All, TableZone.All, 0, 0, 0, "margin", string.Format("{0}px {1}px {2}px {3}px", tableMargin.Y, tableMargin.Width, tableMargin.Height, tableMargin.X), false);
            tableTotalWidth += tableMargin.X + tableMargin.Width;
            tableTotalHeight += tableMargin.Y + tableMargin.Height;

            // The sheet's default font becomes the table font; cells with font index 0 keep it.
            tableCreator.SetFont(SelectMethod.All, TableZone.All, 0, 0, 0, GetFontStyle(viewData.defFontStyle), FontVariant.Normal, GetFontWeight(viewData.defFontStyle), GetFontSize(viewData.defFontPoint * viewData.scale / 100.0, tableScale), null, viewData.defFontName);

            if (editMode == 2)
            {
                // Runs before the cell loop so that the placeholders SearchCellData appends for
                // named cells without records are part of the snapshot taken below.
                SetNamedCells(viewData, namedCells);
            }

            // The previous cell's attributes and a flag, used to avoid drawing a shared vertical
            // border twice.
            CellAttrInfo lastAttr = new CellAttrInfo();
            bool lastDataExist = false;
            int cellDataCount = viewData.cellData.Count;
            // The loop works on this array so that it can replace entries with page-relative
            // copies.
            CellData[] pageCells = viewData.cellData.ToArray();

            patterns = new Dictionary<string, string>();

            for (int j = 0; j < cellDataCount; j++)
            {
                int attrIndex = 0;
                int textInfoIndex = 0;
                string formatClass_plus = null;
                string formatClass_minus = null;
                string formatClass_zero = null;
                bool useColorFormat = false;
                CellData cellData = pageCells[j];
                // A cell's start holds its first column and row in X and Y and its last column and
                // row in Width and Height. Cells that start outside the arrays, start past the
                // page, or end before it are skipped.
                if (cellData.start.X >= viewData.cellWidth.Length || cellData.start.X > pageRect.Width || cellData.start.Y >= viewData.cellHeight.Length || cellData.start.Y > pageRect.Height
                    || cellData.start.Width < pageRect.X || cellData.start.Height < pageRect.Y || cellData.start.X < 0 || cellData.start.Y < 0)
                {
                    continue;
                }

                //列の位置が全て不可視(0)かどうか
                bool allColumnIsZero = true;
                // A cell or merge whose columns all have width 0 is not written at all.
                for (int x = cellData.start.X; x <= cellData.start.Width && x < viewData.cellWidth.Length; x++)
                {
                    if (viewData.cellWidth[x] != 0)
                    {
                        allColumnIsZero = false;
                        break;
                    }
                }
                if (allColumnIsZero)
                {
                    continue;
                }
                //行の位置が全て不可視(0)かどうか
                bool allRowIsZero = true;
                // The same applies to rows: if every height is 0, the cell is skipped.
                for (int y = cellData.start.Y; y <= cellData.start.Height && y < viewData.cellHeight.Length; y++)
                {
                    if (viewData.cellHeight[y] != 0)
                    {
                        allRowIsZero = false;
                        break;
                    }
                }
                if (allRowIsZero)
                {
                    continue;
                }

                // A negative pos marks a placeholder with no stored record. It gets no formatting
                // or value, only a text input in edit mode 2 when it is named.
                if (cellData.pos < 0)
                {
                    //値セルとして扱うのが適当な設定セルを入力セルとして設定する。
                    if (editMode == 2 && cellData.isNamedCell)
                    {
                        tableCreator.SetValueType(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, ValueType.Text);
                    }
                    continue;
                }

                // Each record begins with the attribute index, followed by the text info index;
                // ReadTextInfo later reads on from where these two reads leave the stream.
                document.Seek(cellData.pos, SeekOrigin.Begin);
                document.Read(ref attrIndex);
                document.Read(ref textInfoIndex);

                CellAttrInfo attr = viewData.attrInfo[attrIndex];

                // From here on the cell's coordinates are relative to the page, on a copy, so the
                // entry stored in viewData.cellData keeps its sheet position.
                cellData = pageCells[j] = cellData.CopyTo();
                cellData.start.X -= pageRect.X;
                cellData.start.Y -= pageRect.Y;
                cellData.start.Width -= pageRect.X;
                cellData.start.Height -= pageRect.Y;
                // Parts before the page clamp to 0: a cell spanning sheet columns 3 to 7 on a page
                // starting at column 5 becomes columns 0 to 2.
                if (cellData.start.X < 0) { cellData.start.X = 0; }
                if (cellData.start.Y < 0) { cellData.start.Y = 0; }
                if (cellData.start.Width < 0) { cellData.start.Width = 0; }
                if (cellData.start.Height < 0) { cellData.start.Height = 0; }

                // A nonzero fls draws a solid or patterned background through WritePattern.
                if (attr.fls != 0)
                {
                    WritePattern(tableCreator, attr, cellData.start.X, cellData.start.Y);
                }

                // Each side whose dg value is above 0 gets its width from GetBorderWeight, its
                // style from GetBorderStyle and its color from the matching icv value.
                if (attr.dgTop > 0)
                {
                    tableCreator.SetBorderTop(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetBorderWeight(attr.dgTop), GetColorString(attr.icvTop), GetBorderStyle(attr.dgTop));
                }
                if (attr.dgBottom > 0)
                {
                    tableCreator.SetBorderBottom(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetBorderWeight(attr.dgBottom), GetColorString(attr.icvBottom), GetBorderStyle(attr.dgBottom));
                }
                if (attr.dgLeft > 0)
                {
                    // The left border is left out when the record just before this one in the list
                    // covers the same rows, ends in the column directly to the left, has a visible
                    // first column and has a right border with the same dg value, since that right
                    // border already draws the line.
                    bool drawLeftBorder = true;
                    if (lastDataExist == true)
                    {
                        CellData lastCellData = pageCells[j - 1];
                        if (cellData.start.Y == lastCellData.start.Y && cellData.start.Height == lastCellData.start.Height
                            && cellData.start.X - 1 == lastCellData.start.Width && viewData.cellWidth[lastCellData.start.X] != 0
                            && lastAttr.dgRight == attr.dgLeft)
                        {
                            drawLeftBorder = false;
                        }

                    }
                    if (drawLeftBorder)
                    {
                        tableCreator.SetBorderLeft(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetBorderWeight(attr.dgLeft), GetColorString(attr.icvLeft), GetBorderStyle(attr.dgLeft));
                    }
                }
                if (attr.dgRight > 0)
                {
                    tableCreator.SetBorderRight(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetBorderWeight(attr.dgRight), GetColorString(attr.icvRight), GetBorderStyle(attr.dgRight));
                }

                lastAttr = attr;
                lastDataExist = true;
                // The font index ifnt selects the cell font; its color is used unless
                // number-format colors apply.
                FontInfo font = viewData.fontInfo[attr.ifnt];
                string fontColorStr = GetColorString(font.fontColor);

                // Wrapped text and empty cells map to the multi-line or formula types; see
                // GetValueType.
                ValueType valueType = GetValueType(cellData.type, attr.fWrap);
                // The editMode rule shared with WriteDataValidation, plus any cell holding a
                // formula, decides which cells get an explicit type; the rest keep the table
                // default. Edit mode 64 tests page-relative positions.
                if (editMode == 99 || (editMode == 1 && attr.fLocked == 0) || (editMode == 2 && cellData.isNamedCell) ||
                    (editMode == 64 && cellData.start.X < 10 && cellData.start.Y < 15) ||
                    string.IsNullOrEmpty(cellData.formula) == false)
                {
                    tableCreator.SetValueType(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, valueType);
                }

                switch (valueType)
                {
                    case ValueType.Numeric:
                        {
                            int plus = 0;
                            int minus = -1;
                            int zero = -1;
                            // GetFormat returns the first section of the format and reports color
                            // indexes for the positive, negative and zero sections; minus and zero
                            // stay -1 when the format lacks those sections.
                            string format = GetFormat(cellData.fmt, ref plus, ref minus, ref zero);
                            // When any section has a color, three clr classes named after the hex
                            // colors are registered and appended to the format. For example, a
                            // format whose first section is #,##0 and whose second section carries
                            // a color with palette entry #FF0000, on a #000000 font, yields
                            // "#,##0(clr000000;clrFF0000;clr000000)".
                            if (plus > 0 || minus > 0 || zero > 0)
                            {
                                string strColorPlus = plus == 0 ? fontColorStr : GetDefinedColorString(plus);
                                string strColorMinus = strColorPlus;
                                if (minus != -1)
                                {
                                    strColorMinus = minus == 0 ? fontColorStr : GetDefinedColorString(minus);
                                }
                                string strColorZero = strColorPlus;
                                if (zero != -1)
                                {
                                    strColorZero = zero == 0 ? fontColorStr : GetDefinedColorString(zero);
                                }
                                formatClass_plus = "clr" + strColorPlus.Remove(0, 1);
                                formatClass_minus = "clr" + strColorMinus.Remove(0, 1);
                                formatClass_zero = "clr" + strColorZero.Remove(0, 1);

                                format = format + "(" + formatClass_plus + ";" + formatClass_minus + ";" + formatClass_zero + ")";
                                tableCreator.AddStyleSheet("." + formatClass_plus, "color", strColorPlus);
                                tableCreator.AddStyleSheet("." + formatClass_minus, "color", strColorMinus);
                                // The zero class gets its own rule only when the zero section
                                // names a color.
                                if (zero > 0)
                                {
                                    tableCreator.AddStyleSheet("." + formatClass_zero, "color", strColorZero);
                                }

                                useColorFormat = true;
                            }

                            tableCreator.SetFormat(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, format);
                            break;
                        }
                    case ValueType.Date:
                        {
                            // Date cells use the format chosen by DateFomart rather than the
                            // cell's own format.
                            tableCreator.SetFormat(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetDateFormat(dateFormat));
                            break;
                        }
                }
                // Font settings are written only for a font index other than 0; index 0 keeps the
                // table font. With number-format colors, the clr classes set the color instead of
                // SetColor.
                if (attr.ifnt != 0)
                {
                    if (useColorFormat == false)
                    {
                        tableCreator.SetColor(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, fontColorStr);
                    }

                    tableCreator.SetFont(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetFontStyle(font.fontStyle), FontVariant.Normal, GetFontWeight(font.fontStyle), GetFontSize(font.fontPoint * viewData.scale / 100.0, tableScale), null, font.fontName);

                    // Same decoration code as in the header and footer. For example, style 12
                    // gives 12 - 8 = 4, so line-through without an underline.
                    int uline = 0;
                    if (font.fontULine != 0)
                    {
                        uline = 1;
                    }
                    int fontStyle = font.fontStyle;
                    if (fontStyle >= 16)
                    {
                        fontStyle -= 16;
                    }
                    if (fontStyle >= 8)
                    {
                        fontStyle -= 8;
                    }
                    if (fontStyle >= 4 && fontStyle <= 7)
                    {
                        uline += 2;
                    }
                    switch (uline)
                    {
                        case 1:
                            tableCreator.AddStyleSheet(".underline", "text-decoration", "underline");
                            tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, "underline", true);
                            break;
                        case 2:
                            tableCreator.AddStyleSheet(".line-through", "text-decoration", "line-through");
                            tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, "line-through", true);
                            break;
                        case 3:
                            tableCreator.AddStyleSheet(".under-through", "text-decoration", "underline line-through");
                            tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, "under-through", true);
                            break;
                    }
                }
                // With alc 0, GetTextAlign aligns text to the left and numbers and dates to the
                // right.
                tableCreator.SetTextAlign(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetTextAlign(attr.alc, cellData.type));
                tableCreator.SetVerticalAlign(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, GetVerticalAlign(attr.alcV));
                // Wrapped cells break long words and keep the text's own spaces and line breaks.
                if (attr.fWrap != 0)
                {
                    tableCreator.SetStyle(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, "word-wrap", "break-word", false);
                    tableCreator.SetStyle(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, "white-space", "pre-wrap", false);
                }

                // A valid formula is HTML-encoded into the cell. An invalid one gets the error
                // background, if set, and ValueType.None, replacing any type set above.
                if (string.IsNullOrEmpty(cellData.formula) == false)
                {
                    if (cellData.isValidFormula)
                    {
                        tableCreator.SetFormula(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, HttpUtility.HtmlEncode(cellData.formula));
                    }
                    else
                    {
                        if (!errorFormulaCellColor.IsEmpty)
                        {
                            // For example, Color.Gray (ARGB FF808080) gives #808080.
                            tableCreator.SetBackGroundColor(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, "#" + (errorFormulaCellColor.ToArgb() & 0xFFFFFF).ToString("X6"));                        
                        }                        
                        tableCreator.SetValueType(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, ValueType.None);
                    }
                }

                // Yields the thread for 1ms every 50 records, counting from j = 0, so a
                // 1000-record sheet sleeps 20 times.
                if (j % 50 == 0)
                {
                    //WEB追加(ASP.NETのリソース）
                    Thread.Sleep(1);
                }

                // A textInfoIndex of 0 marks a record without text, which gets no cell value.
                if (textInfoIndex != 0)
                {
                    // The document supplies the run count and the array is filled in place; only
                    // the first run's text becomes the cell value.
                    int textInfoCount = this.document.GetTextInfoCount();
                    TextInfo[] textInfo = new TextInfo[textInfoCount];
                    for (int i = 0; i < textInfoCount; ++i)
                    {
                        textInfo[i] = new TextInfo();
                    }
                    this.document.ReadTextInfo(textInfo);
                    // The cell's sign picks the class: 0 uses the zero class, -1 the minus class,
                    // and anything else the plus class.
                    if (useColorFormat)
                    {
                        string formatClass = formatClass_plus;
                        if (cellData.sign == 0)
                        {
                            formatClass = formatClass_zero;
                        }
                        else if (cellData.sign == -1)
                        {
                            formatClass = formatClass_minus;
                        }

                        tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, formatClass, true);
                    }
                    // Backslashes are shown as ¥, and control characters 1 to 4 and 11 are removed
                    // before encoding.
                    string text = textInfo[0].text.Replace("\\", "¥");
                    if (text.IndexOf("\x0004") >= 0)
                    {
                        text = text.Replace("\x0004", "");
                    }
                    //制御文字を取り除く
                    if (text.IndexOf("\x0001") >= 0)
                    {
                        text = text.Replace("\x0001", "");
                    }
                    if (text.IndexOf("\x0002") >= 0)
                    {
                        text = text.Replace("\x0002", "");
                    }
                    if (text.IndexOf("\x0003") >= 0)
                    {
                        text = text.Replace("\x0003", "");
                    }
                    if (text.IndexOf("\x000B") >= 0)
                    {
                        text = text.Replace("\x000B", "");
                    }

                    // Encoding must happen before spaces and line breaks are replaced. Otherwise
                    // the inserted &nbsp; and <BR> would be escaped.
                    text = HttpUtility.HtmlEncode(text);
                    // &nbsp; keeps consecutive spaces, and both CRLF and LF become <BR>.
                    if (text.IndexOf(" ") >= 0)
                    {
                        text = text.Replace(" ", "&nbsp;");
                    }
                    if (text.IndexOf("\r\n") >= 0)
                    {
                        text = text.Replace("\r\n", "<BR>");
                    }
                    if (text.IndexOf("\n") >= 0)
                    {
                        text = text.Replace("\n", "<BR>");
                    }
                    if (viewData.hyperlinks != null && viewData.hyperlinks.Length > 0 && hyperlinkEnabled)
                    {
                        // Link ranges are sheet positions, so they are compared with the cell's
                        // entry in viewData.cellData, not with its page-relative copy.
                        Rectangle sheetStart = viewData.cellData[j].start;
                        // Every link whose range covers the cell wraps the text, so overlapping
                        // links produce nested anchors. Links that IsScriptUrl flags leave the
                        // text unwrapped, and a wrapped cell loses the value type set above.
                        for (int k = 0; k < viewData.hyperlinks.Length; k++)
                        {
                            Hyperlink hlink = viewData.hyperlinks[k];
                            if (hlink != null && hlink.cellPosition != null)
                            {
                                if (sheetStart.X >= hlink.cellPosition.sx && sheetStart.X <= hlink.cellPosition.ex
                                    && sheetStart.Y >= hlink.cellPosition.sy && sheetStart.Y <= hlink.cellPosition.ey)
                                {
                                    if (!IsScriptUrl(hlink.hyperlink))
                                    {
                                        // The URL is attribute-encoded, and the link opens in a
                                        // new window.
                                        text = "<a href=\"" + HttpUtility.HtmlAttributeEncode(hlink.hyperlink) + "\" target=\"_blank\">" + text + "</a>";
                                        tableCreator.DeleteValueType(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, valueType);
                                    }
                                }
                            }
                        }
                    }
                    tableCreator.SetCellValue(SelectMethod.Format, TableZone.All, 0, cellData.start.X, cellData.start.Y, text);
                }
            }
            return new Size(tableTotalWidth, tableTotalHeight);
        }

        /// <summary>
        /// Places each shape: it clips the shape's cell range to the page, sums column widths and
        /// row heights into pixel offsets, adds the in-cell offsets for the file type, scales by
        /// tableScale and anchors the image to its start cell with the margins added. Images are
        /// saved under ImagePath when that works, and embedded as base64 otherwise.
        /// </summary>
        private void WriteImage(TableCreator tableCreator, ViewData viewData, string tableName, Rectangle pageRect)
        {
            for (int i = 0; i < viewData.shapeCount; i++)
            {
                // Stops early when shapeInfo holds fewer entries than shapeCount.
                if (viewData.shapeInfo.Count == i)
                {
                    break;
                }
                Rectangle shapeRange = viewData.shapeInfo[i].rect;
                // Same range test as for cells: X and Y are the first column and row, Width and
                // Height the last.
                if (shapeRange.X >= viewData.cellWidth.Length || shapeRange.X > pageRect.Width || shapeRange.Y >= viewData.cellHeight.Length || shapeRange.Y > pageRect.Height
                    || shapeRange.Width < pageRect.X || shapeRange.Height < pageRect.Y || shapeRange.X < 0 || shapeRange.Y < 0)
                {
                    continue;
                }
                shapeRange.X -= pageRect.X;
                shapeRange.Y -= pageRect.Y;
                shapeRange.Width -= pageRect.X;
                shapeRange.Height -= pageRect.Y;
                if (shapeRange.X < 0) { shapeRange.X = 0; }
                if (shapeRange.Y < 0) { shapeRange.Y = 0; }
                if (shapeRange.Width < 0) { shapeRange.Width = 0; }
                if (shapeRange.Height < 0) { shapeRange.Height = 0; }

                // rect.X and rect.Y collect the offset from the anchor cell, while rect.Width and
                // rect.Height collect the distance to the end, so the drawn size is Width - X by
                // Height - Y.
                Rectangle rect = new Rectangle(0, 0, 0, 0);
                if (viewData.mergeRectArray != null)
                {
                    int mergeCount = viewData.mergeRectArray.Length;
                    for (int j = 0; j < mergeCount; j++)
                    {
                        // Handles a merge with X or Y at 0 that contains the shape's start cell
                        // without starting there. The anchor moves to the merge's corner, and the
                        // skipped widths and heights go into rect.X and rect.Y, so the image stays
                        // in place.
                        if (viewData.mergeRectArray[j].X == 0 || viewData.mergeRectArray[j].Y == 0)
                        {
                            if (viewData.mergeRectArray[j].X <= shapeRange.X && viewData.mergeRectArray[j].Width >= shapeRange.X && viewData.mergeRectArray[j].Y <= shapeRange.Y && viewData.mergeRectArray[j].Height >= shapeRange.Y)
                            {
                                if (viewData.mergeRectArray[j].X == shapeRange.X && viewData.mergeRectArray[j].Y == shapeRange.Y)
                                {
                                    //最初から結合されている
                                    break;
                                }
                                int start_x = 0;
                                int start_y = 0;
                                if (shapeRange.X <= shapeRange.Width)
                                {
                                    start_x = shapeRange.X;
                                    shapeRange.X = viewData.mergeRectArray[j].X;
                                }
                                else
                                {
                                    start_x = shapeRange.Width;
                                    shapeRange.Width = viewData.mergeRectArray[j].X;
                                }
                                for (int l = viewData.mergeRectArray[j].X; l < start_x; l++)
                                {
                                    rect.X += viewData.cellWidth[l];
                                }
                                if (shapeRange.Y <= shapeRange.Height)
                                {
                                    start_y = shapeRange.Y;
                                    shapeRange.Y = viewData.mergeRectArray[j].Y;
                                }
                                else
                                {
                                    start_y = shapeRange.Height;
                                    shapeRange.Height = viewData.mergeRectArray[j].Y;
                                }
                                for (int l = viewData.mergeRectArray[j].Y; l < start_y; l++)
                                {
                                    rect.Y += viewData.cellHeight[l];
                                }
                                break;
                            }
                        }
                    }
                }
                // Width sums the columns from the start column up to, but not including, the end
                // column; the sum is subtracted instead when the end lies left of the start.
                if (shapeRange.X < shapeRange.Width)
                {

                    // For example, column widths 64, 80, 72 and 50 and a shape from column 1 to
                    // column 3 give 80 + 72 = 152.
                    for (int k = shapeRange.X; k < shapeRange.Width; k++)
                    {
                        rect.Width += viewData.cellWidth[k + pageRect.X];
                    }
                }
                else
                {
                    for (int k = shapeRange.Width; k < shapeRange.X; k++)
                    {
                        rect.Width -= viewData.cellWidth[k + pageRect.X];
                    }
                }
                if (shapeRange.Y < shapeRange.Height)
                {
                    for (int k = shapeRange.Y; k < shapeRange.Height; k++)
                    {
                        rect.Height += viewData.cellHeight[k + pageRect.Y];
                    }
                }
                else
                {
                    for (int k = shapeRange.Height; k < shapeRange.Y; k++)
                    {
                        rect.Height -= viewData.cellHeight[k + pageRect.Y];
                    }
                }
                Rectangle shapeRelativeRange = viewData.shapeInfo[i].rectRelative;
                //XlsCoreは細かい調整が必要
                if (document.ExcelFileType == ExcelFileType.Excel2003)
                {
                    // Excel2003 offsets are fractions of the anchor cells: out of 1024 for columns
                    // and out of 255 for rows. Continuing the example, an X offset of 256 adds 80
                    // * 256 / 1024 = 20 and a Width offset of 512 adds 50 * 512 / 1024 = 25, so
                    // rect.Width becomes 177 and the drawn width is 157.
                    rect.X += viewData.cellWidth[shapeRange.X + pageRect.X] * shapeRelativeRange.X / 1024;
                    rect.Width += viewData.cellWidth[shapeRange.Width + pageRect.X] * shapeRelativeRange.Width / 1024;
                    rect.Y += viewData.cellHeight[shapeRange.Y + pageRect.Y] * shapeRelativeRange.Y / 255;
                    rect.Height += viewData.cellHeight[shapeRange.Height + pageRect.Y] * shapeRelativeRange.Height / 255;
                }
                else
                {
                    //XlsxCoreの場合の調整
                    int base_width = (int)((int)(viewData.defFontPoint * 96.0 / 72.0 + 0.5) / 2.0 + 0.5);
                    int dest_width = (int)((int)(viewData.defFontPoint * 96.0 / 72.0 + 0.5) / 2.0 + 0.5);
                    Rectangle newShapeRelative = new Rectangle(shapeRelativeRange.X > 0 ? shapeRelativeRange.X * dest_width / base_width : 0, shapeRelativeRange.Y > 0 ? shapeRelativeRange.Y * dest_width / base_width : 0,
                    shapeRelativeRange.Width > 0 ? shapeRelativeRange.Width * dest_width / base_width : 0, shapeRelativeRange.Height > 0 ? shapeRelativeRange.Height * dest_width / base_width : 0);
                    // Other files add their offsets multiplied by the sheet scale: an offset of 40
                    // at scale 150 adds 60.
                    rect.X += newShapeRelative.X * viewData.scale / 100;
                    rect.Width += newShapeRelative.Width * viewData.scale / 100;
                    rect.Y += newShapeRelative.Y * viewData.scale / 100;
                    rect.Height += newShapeRelative.Height * viewData.scale / 100;
                }
                // tableScale then applies to all four values with integer division.
                rect = new Rectangle(rect.X * tableScale / 100, rect.Y * tableScale / 100, rect.Width * tableScale / 100, rect.Height * tableScale / 100);
                ShapeInfo si = viewData.shapeInfo[i];
                if (si.image != null)
                {
                    bool imageSaved = false;

                    // Saving needs a current HttpContext to map ImagePath; any failure, including
                    // the absence of a request, falls back to embedding.
                    if (string.IsNullOrEmpty(this.imagePath) == false)
                    {
                        //画像を保存する
                        try
                        {
                            //ファイル名の生成
                            string saveImageName = tableName + "_image_" + Path.ChangeExtension(Path.GetRandomFileName(), "png");
                            // MapPath turns the virtual ImagePath into a folder, which is created
                            // if missing. The random file name keeps images from different
                            // conversions apart, and the table id prefix ties each file to its
                            // table.
                            string saveImagePath = HttpContext.Current.Server.MapPath(imagePath) + "\\";
                            Directory.CreateDirectory(saveImagePath);
                            File.WriteAllBytes(saveImagePath + saveImageName, si.image);
                            // The size is passed as pixel numbers in strings. The element id here
                            // is "image" plus n, while embedded images use tableName + "_image"
                            // plus n.
                            tableCreator.AddImage(shapeRange.X, shapeRange.Y, rect.X + tableMargin.X, rect.Y + tableMargin.Y, (rect.Width - rect.X).ToString(), (rect.Height - rect.Y).ToString(), imagePath + "/" + saveImageName, "image" + (i + 1).ToString());
                            imageSaved = true;

                        }
                        catch
                        {
                        }
                    }
                    if (imageSaved == false)
                    {
                        // Embeds the bytes as a data URL, using the type detected by
                        // GetImageMimeType.
                        string imageUrl = "data:" + GetImageMimeType(si.image) + ";base64," + Convert.ToBase64String(si.image);
                        tableCreator.AddImage(shapeRange.X, shapeRange.Y, rect.X + tableMargin.X, rect.Y + tableMargin.Y, (rect.Width - rect.X).ToString(), (rect.Height - rect.Y).ToString(), imageUrl, tableName + "_image" + (i + 1).ToString());
                    }
                    // Yields for 1ms on every tenth shape index, counting from 0.
                    if (i % 10 == 0)
                    {
                        Thread.Sleep(1);
                    }
                }
            }
        }
        /// <summary>
        /// Checks a hyperlink's scheme. Whitespace and control characters are removed first, so "
        /// Java\tScript:..." still yields "javascript". The scheme is compared in lower case
        /// against javascript, vbscript and data; a URL with no colon, or with a colon at index 0,
        /// returns false.
        /// </summary>
        private static bool IsScriptUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            StringBuilder sb = new StringBuilder(url.Length);
            foreach (char c in url)
            {
                if (!char.IsWhiteSpace(c) && !char.IsControl(c))
                {
                    sb.Append(c);
                }
            }
            string s = sb.ToString();
            int colon = s.IndexOf(':');
            if (colon <= 0)
            {
                return false;
            }
            string scheme = s.Substring(0, colon).ToLowerInvariant();
            return scheme == "javascript" || scheme == "vbscript" || scheme == "data";
        }
        /// <summary>
        /// Decodes the bytes with System.Drawing only to read RawFormat; any format other than the
        /// six checked maps to image/jpeg. Bytes that are not an image throw from Image.FromStream.
        /// </summary>
        private string GetImageMimeType(byte[] imageBinary)
        {
            MemoryStream stream = new MemoryStream(imageBinary);
            Image image = Image.FromStream(stream);
            string mimeType = "image/jpeg";
            if (image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Gif))
            {
                mimeType = "image/gif";
            }
            else if (image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg))
            {
                mimeType = "image/jpeg";
            }
            else if (image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Bmp))
            {
                mimeType = "image/bmp";
            }
            else if (image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Png))
            {
                mimeType = "image/png";
            }
            else if (image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Emf))
            {
                mimeType = "image/x-emf";
            }
            else if (image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Wmf))
            {
                mimeType = "image/x-wmf";
            }
            image.Dispose();
            stream.Close();
            stream.Dispose();

            image = null;
            return mimeType;
        }
        /// <summary>
        /// For each validation range, visits every sheet cell inside the page, finds its record or
        /// adds a placeholder, and applies the editMode rule. Integer and decimal rules get a
        /// verify string, and list rules become a List input with their options.
        /// </summary>
        private void WriteDataValidation(TableCreator tableCreator, ViewData viewData, Rectangle pageRect)
        {
            if (viewData.dataValidations == null)
            {
                return;
            }
            for (int i = 0; i < viewData.dataValidations.Length; i++)
            {
                DataValidation validation = viewData.dataValidations[i];
                StringBuilder formatStr = null;
                if (validation != null)
                {
                    if (validation.data != null)
                    {
                        // List options are joined as ";a;b;c", with a leading semicolon; null,
                        // empty and single-space items are dropped.
                        formatStr = new StringBuilder();
                        foreach (string s in validation.data)
                        {
                            if (!string.IsNullOrEmpty(s) && !(s == " "))
                            {
                                formatStr = formatStr.Append(";");
                                formatStr = formatStr.Append(s);
                            }
                        }
                    }
                    for (int j = 0; j < validation.cellPositions.Count; j++)
                    {
                        for (int k = validation.cellPositions[j].sy; k <= validation.cellPositions[j].ey; k++)
                        {
                            for (int l = validation.cellPositions[j].sx; l <= validation.cellPositions[j].ex; l++)
                            {
                                // Positions are sheet indices: those outside the page are skipped,
                                // and the rest are shifted to page indices.
                                if (l < pageRect.X || l > pageRect.Width || k < pageRect.Y || k > pageRect.Height)
                                {
                                    continue;
                                }
                                int x = l - pageRect.X;
                                int y = k - pageRect.Y;
                                int attrIndex = 0;
                                // When a position has no record, SearchCellData appends a
                                // placeholder, so an empty validated cell still gets its input.
                                // Placeholders count as locked, because locked keeps its default
                                // of 1.
                                int cellDataIndex = SearchCellData(viewData, l, k, false);
                                if (cellDataIndex >= 0 && cellDataIndex < viewData.cellData.Count)
                                {
                                    short locked = 1;

                                    if (viewData.cellData[cellDataIndex].pos >= 0)
                                    {
                                        document.Seek(viewData.cellData[cellDataIndex].pos, SeekOrigin.Begin);
                                        document.Read(ref attrIndex);

                                        locked = viewData.attrInfo[attrIndex].fLocked;
                                    }

                                    // The same editMode rules as WriteTableData decide which cells
                                    // receive validation, on page-relative positions as there.
                                    if (editMode == 99 || (editMode == 1 && locked == 0) || (editMode == 2 && viewData.cellData[cellDataIndex].isNamedCell) ||
                                        (editMode == 64 && x < 10 && y < 15))
                                    {
                                        // Only Integer, Decimal and List are handled; other
                                        // validation types write nothing.
                                        switch (validation.type)
                                        {
                                            case DataValidationType.Integer:
                                            case DataValidationType.Decimal:
                                                string str = GetVerify(validation._operator, validation.min, validation.max, validation.error);
                                                if (!string.IsNullOrEmpty(str))
                                                {
                                                    tableCreator.SetVerify(SelectMethod.Format, TableZone.All, 0, x, y, str);
                                                }
                                                break;
                                            case DataValidationType.List:
                                                tableCreator.SetValueType(SelectMethod.Format, TableZone.All, 0, x, y, ValueType.List);
                                                tableCreator.SetFormat(SelectMethod.Format, TableZone.All, 0, x, y, formatStr.ToString());
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Applies each rule's dxf to the rule's fit positions on the page, overriding the fill,
        /// borders, number format and value, color, font style, weight and decoration that
        /// WriteTableData set. Negative border values keep what is already there, and border and
        /// fill values of 0 remove it. Positions arrive as sheet indices and are shifted to page
        /// indices.
        /// </summary>
        private void WriteConditionalFormatting(TableCreator tableCreator, ViewData viewData, Rectangle pageRect)
        {
            if (viewData.conditionalFormattings == null)
            {
                return;
            }
            for (int i = 0; i < viewData.conditionalFormattings.Length; i++)
            {
                ConditionalFormatting conditionalFormatting = viewData.conditionalFormattings[i];
                if (conditionalFormatting != null && conditionalFormatting.cfRules != null)
                {
                    foreach (ConditionalFormattingRule rule in conditionalFormatting.cfRules)
                    {
                        if (rule.fitPosition != null && rule.fitPosition.Length > 0)
                        {
                            // x_before and y_before hold the previous position. lastFormat
                            // survives only across horizontally adjacent positions in one row, and
                            // a row change also clears beforeExist, so the left-border check
                            // compares against the previous position in the same run.
                            int x_before = 0;
                            int y_before = 0;
                            int x_prev = 0;
                            bool beforeExist = false;
                            Formatting lastFormat = new Formatting();
                            foreach (Point sheetPoint in rule.fitPosition)
                            {
                                if (sheetPoint.X < pageRect.X || sheetPoint.X > pageRect.Width || sheetPoint.Y < pageRect.Y || sheetPoint.Y > pageRect.Height)
                                {
                                    continue;
                                }
                                Point fitPoint = new Point(sheetPoint.X - pageRect.X, sheetPoint.Y - pageRect.Y);
                                x_prev = x_before;
                                int y_prev = y_before;
                                x_before = fitPoint.X;
                                y_before = fitPoint.Y;
                                if (y_prev != y_before)
                                {
                                    beforeExist = false;
                                }
                                if (y_prev != y_before || x_prev + 1 != x_before)
                                {
                                    //new Formattingする
                                    lastFormat = new Formatting();
                                }

                                Formatting formatting;
                                if (rule.dxf != null)
                                {
                                    // The rule's dxf is copied so that filling in the cell's own
                                    // values below does not change the rule for the next position.
                                    formatting = rule.dxf.CopyTo();
                                }
                                else
                                {
                                    formatting = new Formatting();
                                }

                                string formatClass_plus = null;
                                string formatClass_minus = null;
                                string formatClass_zero = null;
                                bool useColorFormat = false;

                                CellAttrInfo attr = null;
                                int attrIndex = 0;
                                int textInfoIndex = 0;
                                // Looks up the sheet position, appending a placeholder when there
                                // is no record; attr stays null for placeholders.
                                int cellDataIndex = SearchCellData(viewData, sheetPoint.X, sheetPoint.Y, false);
                                if (cellDataIndex >= 0 && cellDataIndex < viewData.cellData.Count)
                                {
                                    if (viewData.cellData[cellDataIndex].pos >= 0)
                                    {
                                        document.Seek(viewData.cellData[cellDataIndex].pos, SeekOrigin.Begin);
                                        document.Read(ref attrIndex);

                                        attr = viewData.attrInfo[attrIndex];
                                    }

                                    // With fls -1, the cell's own fill is used, or attrInfo[0]'s
                                    // fill for a placeholder. A 0 fill with a nonzero background
                                    // color becomes 1, a solid fill.
                                    if (formatting.fls == -1)
                                    {
                                        if (attr != null)
                                        {
                                            formatting.fls = attr.fls;
                                            formatting.icvBack = attr.icvBack;
                                            formatting.icvFore = attr.icvFore;
                                        }
                                        else
                                        {
                                            //Default
                                            formatting.fls = viewData.attrInfo[0].fls;
                                        }
                                        if (formatting.fls == 0 && formatting.icvBack != 0)
                                        {
                                            formatting.fls = 1;
                                        }
                                    }

                                    // A positive fill is drawn. A fill of 0 instead loads the
                                    // cell's own fill values so that DeletePattern removes that
                                    // cell's background color and pattern class.
                                    if (formatting.fls > 0)
                                    {
                                        WritePattern(tableCreator, formatting, fitPoint.X, fitPoint.Y);
                                    }
                                    else if (formatting.fls == 0)
                                    {
                                        if (attr != null)
                                        {
                                            formatting.fls = attr.fls;
                                            formatting.icvFore = attr.icvFore;
                                            formatting.icvBack = attr.icvBack;
                                        }
                                        else
                                        {
                                            //Default
                                            formatting.fls = viewData.attrInfo[0].fls;
                                            formatting.icvFore = viewData.attrInfo[0].icvFore;
                                            formatting.icvBack = viewData.attrInfo[0].icvBack;
                                        }

                                        //DeletePattern
                                        DeletePattern(tableCreator, formatting, fitPoint.X, fitPoint.Y);
                                    }

                                    // For each border side, a value above 0 sets the border,
                                    // exactly 0 deletes it, and a negative value leaves
                                    // WriteTableData's border in place.
                                    if (formatting.dgTop > 0)
                                    {
                                        tableCreator.SetBorderTop(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, GetBorderWeight(formatting.dgTop), GetColorString(formatting.icvTop), GetBorderStyle(formatting.dgTop));
                                    }
                                    else if (formatting.dgTop == 0)
                                    {

                                        tableCreator.DeleteBorderTop(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y);
                                    }

                                    if (formatting.dgBottom > 0)
                                    {
                                        tableCreator.SetBorderBottom(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, GetBorderWeight(formatting.dgBottom), GetColorString(formatting.icvBottom), GetBorderStyle(formatting.dgBottom));
                                    }
                                    else if (formatting.dgBottom == 0)
                                    {
                                        tableCreator.DeleteBorderBottom(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y);
                                    }

                                    if (formatting.dgLeft > 0)
                                    {
                                        // Same shared-border rule as in WriteTableData, but
                                        // compared only with the previous position's formatting.
                                        bool drawLeftBorder = true;
                                        if (beforeExist == true)
                                        {
                                            if (lastFormat.dgRight == formatting.dgLeft)
                                            {
                                                drawLeftBorder = false;
                                            }
                                        }

                                        if (drawLeftBorder)
                                        {
                                            tableCreator.SetBorderLeft(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, GetBorderWeight(formatting.dgLeft), GetColorString(formatting.icvLeft), GetBorderStyle(formatting.dgLeft));
                                        }
                                    }
                                    else if (formatting.dgLeft == 0)
                                    {
                                        tableCreator.DeleteBorderLeft(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y);
                                    }

                                    if (formatting.dgRight > 0)
                                    {
                                        tableCreator.SetBorderRight(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, GetBorderWeight(formatting.dgRight), GetColorString(formatting.icvRight), GetBorderStyle(formatting.dgRight));
                                    }
                                    else if (formatting.dgRight == 0)
                                    {
                                        tableCreator.DeleteBorderRight(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y);
                                    }

                                    // Copied so that the next position compares against this
                                    // position's final borders.
                                    lastFormat = formatting.CopyTo();
                                    beforeExist = true;

                                    //フォント
                                    string value = "";
                                    // For placeholders font stays null, and the sheet defaults are
                                    // used below.
                                    FontInfo font = null;
                                    if (attr != null)
                                    {
                                        font = viewData.fontInfo[attr.ifnt];
                                    }
                                    string colorStr = "";
                                    // For Excel2003 files, an indexed color above 0 goes through
                                    // the palette; otherwise the rgb value goes through
                                    // GetColorString.
                                    if (document.ExcelFileType == ExcelFileType.Excel2003 && formatting.indexed > 0)
                                    {
                                        colorStr = GetColorString(formatting.indexed);
                                    }
                                    else
                                    {
                                        colorStr = GetColorString(formatting.rgb);
                                    }

                                    //値・書式・セルの修正
                                    if (formatting.formatCode != null)
                                    {
                                        // A placeholder without a record (pos -1) has no text to read.
                                        if (viewData.cellData[cellDataIndex].pos >= 0)
                                        {
                                            document.Seek(viewData.cellData[cellDataIndex].pos, SeekOrigin.Begin);
                                            document.Read(ref attrIndex);
                                            document.Read(ref textInfoIndex);
                                        }

                                        // Reformatting happens only when the rule has a
                                        // formatCode; the text to format is the cell's first run,
                                        // read after the two indexes.
                                        short wrap = ((attr != null) ? attr.fWrap : (short)0);
                                        ValueType valueType = GetValueType(viewData.cellData[cellDataIndex].type, wrap);

                                        //実際の値を取得
                                        if (viewData.cellData[cellDataIndex].pos >= 0 && textInfoIndex > 0)
                                        {
                                            int textInfoCount = this.document.GetTextInfoCount();
                                            TextInfo[] textInfo = new TextInfo[textInfoCount];
                                            for (int i2 = 0; i2 < textInfoCount; ++i2)
                                            {
                                                textInfo[i2] = new TextInfo();
                                            }
                                            this.document.ReadTextInfo(textInfo);
                                            value = textInfo[0].text;
                                        }
                                        // The text is parsed back to a number, or to a date as an
                                        // OLE Automation date, using the current culture; text
                                        // that does not parse leaves 0.
                                        double valueOnly = 0.0;
                                        switch (valueType)
                                        {
                                            case ValueType.Numeric:
                                                try { valueOnly = Convert.ToDouble(value); }  catch { }
                                                break;
                                            case ValueType.Date:
                                                try { valueOnly = Convert.ToDateTime(value).ToOADate(); } catch { } //日付に変換できませんでした
                                                break;
                                        }

                                        int newFormatType = -1;
                                        bool newIsDate = false;

                                        // For numeric and date cells, FormatString receives only a
                                        // \x0001 marker (or "" when there was no text), with the
                                        // number itself in valueOnly.
                                        if (valueType == ValueType.Numeric || valueType == ValueType.Date)
                                        {
                                            StringBuilder helpInfo = new StringBuilder();
                                            if (!string.IsNullOrEmpty(value))
                                            {
                                                helpInfo = helpInfo.Insert(0, "\x0001", 1);
                                            }
                                            value = helpInfo.ToString();
                                        }
                                        // FormatString also reports, through newIsDate, whether
                                        // the format code produced a date.
                                        StringBuilder newValue = new StringBuilder(Format.FormatString(value, valueOnly, formatting.formatCode, formatting.ifmt, ref newFormatType, ref newIsDate, true));

                                        //先頭の制御文字を取り除く
                                        if (newValue.Length > 0 && (newValue[0] != '\0'))
                                        {
                                            // A leading control character is dropped for numeric
                                            // and date cells, or when it is \x0002; a leading '\0'
                                            // is never dropped here.
                                            if (valueType == ValueType.Numeric || valueType == ValueType.Date || newValue[0] == '\x0002')
                                            {
                                                newValue = newValue.Remove(0, 1);
                                            }
                                        }

                                        //最後にvalue に値を入れる
                                        value = newValue.ToString();
                                        value = value.Replace("\\", "¥");
                                        // A number with a date format code becomes a date cell,
                                        // and the other way round.
                                        if (valueType == ValueType.Numeric || valueType == ValueType.Date)
                                        {
                                            valueType = newIsDate == true ? ValueType.Date : ValueType.Numeric;
                                        }
                                        // The same editMode rule as in WriteTableData, except that
                                        // edit mode 1 reads the rule's fLocked rather than the
                                        // cell's.
                                        if (editMode == 99 || (editMode == 1 && formatting.fLocked == 0) || (editMode == 2 && viewData.cellData[cellDataIndex].isNamedCell) ||
                                            (editMode == 64 && fitPoint.X < 10 && fitPoint.Y < 15) ||
                                            string.IsNullOrEmpty(viewData.cellData[cellDataIndex].formula) == false)
                                        {
                                            tableCreator.SetValueType(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, valueType);
                                        }
                                        switch (valueType)
                                        {
                                            case ValueType.Numeric:
                                                {
                                                    int plus = 0;
                                                    int minus = -1;
                                                    int zero = -1;
                                                    // Same color-class logic as in WriteTableData, with
                                                    // the rule's font color in place of the cell's.
                                                    string format = GetFormat(formatting.formatCode, ref plus, ref minus, ref zero);
                                                    if (plus > 0 || minus > 0 || zero > 0)
                                                    {
                                                        string strColorPlus = plus == 0 ? colorStr : GetDefinedColorString(plus);
                                                        string strColorMinus = strColorPlus;
                                                        if (minus != -1)
                                                        {
                                                            strColorMinus = minus == 0 ? colorStr : GetDefinedColorString(minus);
                                                        }
                                                        string strColorZero = strColorPlus;
                                                        if (zero != -1)
                                                        {
                                                            strColorZero = zero == 0 ? colorStr : GetDefinedColorString(zero);
                                                        }
                                                        formatClass_plus = "clr" + strColorPlus.Remove(0, 1);
                                                        formatClass_minus = "clr" + strColorMinus.Remove(0, 1);
                                                        formatClass_zero = "clr" + strColorZero.Remove(0, 1);

                                                        format = format + "(" + formatClass_plus + ";" + formatClass_minus + ";" + formatClass_zero + ")";

                                                        tableCreator.AddStyleSheet("." + formatClass_plus, "color", strColorPlus);
                                                        tableCreator.AddStyleSheet("." + formatClass_minus, "color", strColorMinus);
                                                        if (zero > 0)
                                                        {
                                                            tableCreator.AddStyleSheet("." + formatClass_zero, "color", strColorZero);
                                                        }

                                                        useColorFormat = true;
                                                    }

                                                    tableCreator.SetFormat(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, format);
                                                    break;
                                                }
                                            case ValueType.Date:
                                                {
                                                    tableCreator.SetFormat(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, GetDateFormat(dateFormat));
                                                    break;
                                                }
                                        }
                                    }
                                    // Placeholders never get a color, and cells with clr classes
                                    // take their color from the class.
                                    if (useColorFormat == false && viewData.cellData[cellDataIndex].pos >= 0)
                                    {
                                        tableCreator.SetColor(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, colorStr);
                                    }
                                    FontStyle fs;
                                    // When formatting.i and formatting.b are 0 or above, they
                                    // choose normal or italic and normal or bold directly.
                                    // Negative values fall back to the cell's font, then to the
                                    // sheet default. The size and font name never come from the
                                    // rule.
                                    if (formatting.i >= 0)
                                    {
                                        fs = (formatting.i == 0 ? FontStyle.Normal : FontStyle.Italic);
                                    }
                                    else if (font != null)
                                    {
                                        fs = GetFontStyle(font.fontStyle);
                                    }
                                    else
                                    {
                                        fs = GetFontStyle(viewData.defFontStyle);
                                    }
                                    FontWeight fw;
                                    if (formatting.b >= 0)
                                    {
                                        fw = (formatting.b == 0 ? FontWeight.Normal : FontWeight.Bold);
                                    }
                                    else if (font != null)
                                    {
                                        fw = GetFontWeight(font.fontStyle);
                                    }
                                    else
                                    {
                                        fw = GetFontWeight(viewData.defFontStyle);
                                    }
                                    string pt = "";
                                    if (font != null)
                                    {
                                        pt = GetFontSize(font.fontPoint * viewData.scale / 100.0, tableScale);
                                    }
                                    else
                                    {
                                        pt = GetFontSize(viewData.defFontPoint * viewData.scale / 100.0, tableScale);
                                    }
                                    string fi = "";
                                    if (font != null)
                                    {
                                        fi = font.fontName;
                                    }
                                    else
                                    {
                                        fi = viewData.defFontName;
                                    }
                                    tableCreator.SetFont(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, fs, FontVariant.Normal, fw, pt, null, fi);

                                    int uline = 0;
                                    // Decoration classes from WriteTableData are removed first, so
                                    // only the code computed below remains.
                                    tableCreator.DeleteClass(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, "underline", true);
                                    tableCreator.DeleteClass(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, "line-through", true);
                                    tableCreator.DeleteClass(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, "under-through", true);

                                    // A u or strike value above 0 sets the underline or
                                    // line-through, and 0 leaves it off. A negative value falls
                                    // back to the cell's font or the sheet default, using the same
                                    // style value test as elsewhere.
                                    if (formatting.u > 0)
                                    {
                                        uline = 1;
                                    }
                                    else if (formatting.u < 0)
                                    {
                                        if (font != null)
                                        {
                                            if (font.fontULine != 0)
                                            {
                                                uline = 1;
                                            }
                                        }
                                        else if (viewData.defFontULine != 0)
                                        {
                                            uline = 1;
                                        }
                                    }
                                    if (formatting.strike > 0)
                                    {
                                        uline += 2;
                                    }
                                    else if (formatting.strike < 0)
                                    {
                                        int fs2;
                                        if (font != null)
                                        {
                                            fs2 = font.fontStyle;
                                        }
                                        else
                                        {
                                            fs2 = viewData.defFontStyle;
                                        }
                                        if (fs2 >= 16)
                                        {
                                            fs2 -= 16;
                                        }
                                        if (fs2 >= 8)
                                        {
                                            fs2 -= 8;
                                        }
                                        if (fs2 >= 4 && fs2 <= 7)
                                        {
                                            uline += 2;
                                        }
                                    }
                                    switch (uline)
                                    {
                                        case 1:
                                            tableCreator.AddStyleSheet(".underline", "text-decoration", "underline");
                                            tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, "underline", true);
                                            break;
                                        case 2:
                                            tableCreator.AddStyleSheet(".line-through", "text-decoration", "line-through");
                                            tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, "line-through", true);
                                            break;
                                        case 3:
                                            tableCreator.AddStyleSheet(".under-through", "text-decoration", "underline line-through");
                                            tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, "under-through", true);
                                            break;
                                    }

                                    if (useColorFormat)
                                    {
                                        string formatClass = formatClass_plus;
                                        if (viewData.cellData[cellDataIndex].sign == 0)
                                        {
                                            formatClass = formatClass_zero;
                                        }
                                        else if (viewData.cellData[cellDataIndex].sign == -1)
                                        {
                                            formatClass = formatClass_minus;
                                        }
                                        tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, formatClass, true);
                                    }

                                    // Without a formatCode, the value WriteTableData wrote stays.
                                    // Otherwise the reformatted text is encoded like other cell
                                    // text and replaces it.
                                    if (formatting.formatCode != null)
                                    {
                                        if (value.IndexOf("\x0004") >= 0)
                                        {
                                            value = value.Replace("\x0004", "");
                                        }
                                        value = HttpUtility.HtmlEncode(value);
                                        if (value.IndexOf(" ") >= 0)
                                        {
                                            value = value.Replace(" ", "&nbsp;");
                                        }
                                        if (value.IndexOf("\r\n") >= 0)
                                        {
                                            value = value.Replace("\r\n", "<BR>");
                                        }
                                        if (value.IndexOf("\n") >= 0)
                                        {
                                            value = value.Replace("\n", "<BR>");
                                        }
                                        tableCreator.SetCellValue(SelectMethod.Format, TableZone.All, 0, fitPoint.X, fitPoint.Y, value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An fls of 1 sets a plain background color. Any other fill is drawn by View.GetPattern,
        /// saved as BMP, base64-encoded and registered once per key as a background-image class.
        /// </summary>
        private void WritePattern(TableCreator tableCreator, CellAttrInfo attr, int x, int y)
        {
            if (attr.fls == 1)
            {
                tableCreator.SetBackGroundColor(SelectMethod.Format, TableZone.All, 0, x, y, GetColorString(attr.icvBack));
                return;
            }
            Bitmap patternImage = null;
            string base64Image = "";

            // The key is fls followed by both colors in six-digit hex: fls 3 with icvFore 8 and
            // icvBack 9 gives "3-000008-000009" and the class cellpattern3-000008-000009.
            string patternKey = attr.fls.ToString() + "-" + attr.icvFore.ToString("X6") + "-" + attr.icvBack.ToString("X6");

            if (!patterns.ContainsKey(patternKey))
            {
                patternImage = this.view.GetPattern(attr.fls, attr.icvFore, attr.icvBack);
                if (patternImage != null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        patternImage.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                        base64Image = Convert.ToBase64String(stream.GetBuffer());
                        patterns.Add(patternKey, base64Image);

                        tableCreator.AddStyleSheet(".cellpattern" + patternKey, "background-image", "url(\"data:image/bmp;base64," + base64Image + "\")");
                    }
                }
            }
            else
            {
                base64Image = patterns[patternKey];
            }
            tableCreator.SetClass(SelectMethod.Format, TableZone.All, 0, x, y, "cellpattern" + patternKey, true);
        }

        /// <summary>
        /// Removes the background color and the pattern class built from the given fill values; the
        /// key has to be built exactly as in WritePattern for the class to match.
        /// </summary>
        private void DeletePattern(TableCreator tableCreator, CellAttrInfo attr, int x, int y)
        {
            tableCreator.DeleteBackGroundColor(SelectMethod.Format, TableZone.All, 0, x, y, GetColorString(0));
            string patternKey = attr.fls.ToString() + "-" + attr.icvFore.ToString("X6") + "-" + attr.icvBack.ToString("X6");
            tableCreator.DeleteClass(SelectMethod.Format, TableZone.All, 0, x, y, "cellpattern" + patternKey, true);
        }
        /// <summary>
        /// Builds "min/max(error)" for Between and "min/(error)" for GreaterThanOrEqual, with
        /// numbers formatted in the current culture. For example, Between 1 and 10 with the error
        /// "Out of range" gives "1/10(Out of range)". Operators without a case give "", and then no
        /// verify string is set.
        /// </summary>
        private string GetVerify(DataValidationOperator operatorType, double min, double max, string error)
        {

            string errorMsg = !string.IsNullOrEmpty(error) ? string.Format("({0})", error) : "";
            string result = "";
            switch (operatorType)
            {
                case DataValidationOperator.Between:
                    result = string.Format("{0}/{1}{2}", min, max, errorMsg);
                    break;
                case DataValidationOperator.GreaterThanOrEqual:
                    result = string.Format("{0}/{1}", min, errorMsg);
                    break;
                case DataValidationOperator.LessThanOrEqual:
                    result = string.Format("/{0}{1}", min, errorMsg);
                    break;
            }
            return result;
        }
        #region NamedCellForHTML
        /// <summary>
        /// Marks each cell of each range as named. -1 in Width or Height limits the range to one
        /// column or row, so (2, 3, -1, 5) marks column 2, rows 3 to 5. Cells without a record get
        /// a placeholder with isNamedCell already set.
        /// </summary>
        private void SetNamedCells(ViewData viewData, Rectangle[] cellRanges)
        {
            if (cellRanges == null || cellRanges.Length == 0)
            {
                return;
            }
            foreach (Rectangle range in cellRanges)
            {
                for (int y = range.Y; y <= (range.Height == -1 ? range.Y : range.Height); y++)
                {
                    for (int x = range.X; x <= (range.Width == -1 ? range.X : range.Width); x++)
                    {
                        if (y <= viewData.cellHeight.Length)
                        {
                            int cellDataIndex = SearchCellData(viewData, x, y, true);
                            if (cellDataIndex >= 0 && cellDataIndex < viewData.cellData.Count)
                            {
                                viewData.cellData[cellDataIndex].isNamedCell = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Helper(クラス内でしか使わない）
        /// <summary>
        /// Pairs a sheet name with its JSON grid for AddReferenceVariable.
        /// </summary>
        internal class RefSheetData
        {
            public string sheetName;
            public string sheetData;
        }
        #endregion

        /// <summary>
        /// JSON for a whole sheet. Returns "" when the sheet has no columns and no rows, which
        /// GetHtml treats as nothing to attach.
        /// </summary>
        private string CreateJsonFromValue(ViewData viewData)
        {
            if (viewData.cellWidth.Length == 0 && viewData.cellHeight.Length == 0)
            {
                return "";
            }
            return CreateJsonFromValue(viewData, new Rectangle(0, 0, viewData.cellWidth.Length - 1, viewData.cellHeight.Length - 1));
        }
        /// <summary>
        /// Builds a grid of strings the size of the range, with every cell "" at first. Each
        /// record's first text run is written at its page-relative top-left cell, so a merged area
        /// holds its value only in its first cell.
        /// </summary>
        private string CreateJsonFromValue(ViewData viewData, Rectangle pageRect)
        {
            if (viewData.cellWidth.Length == 0 && viewData.cellHeight.Length == 0)
            {
                return "";
            }
            int width = pageRect.Width - pageRect.X + 1;
            List<List<object>> json = new List<List<object>>(pageRect.Height - pageRect.Y + 1);
            // A new list's Capacity equals the requested size, so it serves as the row and column
            // count here.
            for (int y = 0; y < json.Capacity; y++)
            {
                List<object> row = new List<object>(width);
                for (int x = 0; x < row.Capacity; x++)
                {
                    row.Add("");
                }
                json.Add(row);
            }
            //実際のセルデータの作成
            int cellDataCount = viewData.cellData.Count;
            for (int j = 0; j < cellDataCount; j++)
            {
                int attrIndex = 0;
                int textInfoIndex = 0;
                CellData cellData = viewData.cellData[j];
                if (cellData.start.X >= viewData.cellWidth.Length || cellData.start.X > pageRect.Width || cellData.start.Y >= viewData.cellHeight.Length || cellData.start.Y > pageRect.Height
                    || cellData.start.Width < pageRect.X || cellData.start.Height < pageRect.Y || cellData.start.X < 0 || cellData.start.Y < 0)
                {
                    continue;
                }

                // Placeholders have no record, so their cells stay "".
                if (cellData.pos < 0)
                {
                    continue;
                }

                document.Seek(cellData.pos, SeekOrigin.Begin);
                document.Read(ref attrIndex);
                document.Read(ref textInfoIndex);

                cellData.start.X -= pageRect.X;
                cellData.start.Y -= pageRect.Y;
                cellData.start.Width -= pageRect.X;
                cellData.start.Height -= pageRect.Y;
                if (cellData.start.X < 0) { cellData.start.X = 0; }
                if (cellData.start.Y < 0) { cellData.start.Y = 0; }
                if (cellData.start.Width < 0) { cellData.start.Width = 0; }
                if (cellData.start.Height < 0) { cellData.start.Height = 0; }

                if (j % 50 == 0)
                {
                    //WEB追加(ASP.NETのリソース）
                    Thread.Sleep(1);
                }

                if (textInfoIndex != 0)
                {
                    int textInfoCount = this.document.GetTextInfoCount();
                    TextInfo[] textInfo = new TextInfo[textInfoCount];
                    for (int i = 0; i < textInfoCount; ++i)
                    {
                        textInfo[i] = new TextInfo();
                    }
                    this.document.ReadTextInfo(textInfo);
                    json[cellData.start.Y][cellData.start.X] = textInfo[0].text;
                }
            }
            // Single quotes become &#39; so the JSON can be placed inside a single-quoted string.
            return new JsonValue { Rows = json }.GetJsonValue().Replace("'", "&#39;");
        }

        /// <summary>
		/// 該当するセル位置のセルデータのインデックスを取得する。
		/// </summary>
		/// <param name="x">X座標</param>
		/// <param name="y">Y座標</param>
		/// <param name="isNamedCell">名前付きセル</param>
		/// <returns>セルデータのインデックス</returns>
        int SearchCellData(ViewData viewData, int x, int y, bool isNamedCell)
        {
            // Searches linearly for a record whose start is exactly (x, y), so only the top-left
            // cell of a merge matches. Rows past half the sheet are searched from the end: with
            // 100 rows, y = 60 scans backwards. Without a match, a one-cell placeholder with pos
            // -1 is appended and its index returned, so the result is always a valid index and the
            // list may grow.
            CellData cellData = null;
            if (y > viewData.cellHeight.Length / 2)
            {
                for (int i = viewData.cellData.Count - 1; i >= 0; i--)
                {
                    if (viewData.cellData[i].start.Y == y && viewData.cellData[i].start.X == x)
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = 0; i < viewData.cellData.Count; i++)
                {
                    if (viewData.cellData[i].start.Y == y && viewData.cellData[i].start.X == x)
                    {
                        return i;
                    }
                }
            }
            if (cellData == null)
            {
                cellData = new CellData();
                cellData.pos = -1;
                cellData.start = new Rectangle(x, y, x, y);
                cellData.end = new Rectangle(x, y, x, y);
                cellData.isNamedCell = isNamedCell;
                viewData.cellData.Add(cellData);

                return viewData.cellData.Count - 1;
            }
            return -1;
        }


        string GetColorString(int color)
        {
            return GetColorString(color, true);
        }

        string GetColorString(int color, bool isReverse)
        {
            // Excel2003 colors are palette indexes. Other colors go through Tools.GetColorRGB,
            // unless isReverse is false, and are then printed as #RRGGBB.
            if (document.ExcelFileType == ExcelFileType.Excel2003)
            {
                return GetDefinedColorString(color);
            }
            if (isReverse)
            {
                color = Tools.GetColorRGB(color);
            }
            return "#" + color.ToString("X6");
        }

        string GetDefinedColorString(int color)
        {
            // Drops the alpha: a palette entry of ARGB FF1F4E79 gives #1F4E79.
            int rgb = document.GetPalette(color).ToArgb() & 0xFFFFFF;
            return "#" + rgb.ToString("X6");
        }

        /// <summary>
        /// None gives 0px; Medium and the medium dashed, medium dash-dot and slanted styles give
        /// 2px; Thick gives 3px; every other style gives 1px.
        /// </summary>
        private string GetBorderWeight(short style)
        {

            int weight = 1;
            switch (style)
            {
                case (short)BorderWidth.None:
                    weight = 0;
                    break;
                case (short)BorderWidth.Medium:
                    weight = 2;
                    break;
                case (short)BorderWidth.Thick:
                    weight = 3;
                    break;
                case (short)BorderWidth.MediumDashed:
                    weight = 2;
                    break;
                case (short)BorderWidth.MediumDashDot:
                    weight = 2;
                    break;
                case (short)BorderWidth.SlantedDashDot:
                    weight = 2;
                    break;
            }
            return weight.ToString() + "px";
        }

        /// <summary>
        /// CSS has no dash-dot or hair styles, so the dash-dot variants become dashed and Hair
        /// becomes solid; values without a case default to solid.
        /// </summary>
        private BorderStyle GetBorderStyle(short style)
        {
            switch (style)
            {
                case (short)BorderWidth.None:
                    return BorderStyle.None;
                case (short)BorderWidth.Thin:
                    return BorderStyle.Solid;
                case (short)BorderWidth.Medium:
                    return BorderStyle.Solid;
                case (short)BorderWidth.Dashed:
                    return BorderStyle.Dashed;
                case (short)BorderWidth.Dotted:
                    return BorderStyle.Dotted;
                case (short)BorderWidth.Thick:
                    return BorderStyle.Solid;
                case (short)BorderWidth.Double:
                    return BorderStyle.Double;
                case (short)BorderWidth.Hair:
                    return BorderStyle.Solid;
                case (short)BorderWidth.MediumDashed:
                    return BorderStyle.Dashed;
                case (short)BorderWidth.ThinDashDot:
                    return BorderStyle.Dashed;
                case (short)BorderWidth.MediumDashDot:
                    return BorderStyle.Dashed;
                case (short)BorderWidth.ThinDashDotDot:
                    return BorderStyle.Dashed;
                case (short)BorderWidth.MediumDashDotDot:
                    return BorderStyle.Dashed;
                case (short)BorderWidth.SlantedDashDot:
                    return BorderStyle.Dashed;
            }
            return BorderStyle.Solid;
        }

        /// <summary>
        /// Converts points to pixels at 96 DPI, with scale as a percentage, and truncates: 11pt
        /// gives 14px (14.67) at 100 and 11px at 75.
        /// </summary>
        private string GetFontSize(double point, int scale)
        {
            int size = (int)(point * scale * 96.0 / 7200.0);
            return size.ToString() + "px";
        }
        /// <summary>
        /// Removes 16, 8 and 4 when present and treats the remaining 2 or 3 as italic: 22 gives 6
        /// and then 2, so italic; 13 gives 5 and then 1, so normal.
        /// </summary>
        FontStyle GetFontStyle(int fontStyle)
        {
            int value = fontStyle;
            if (value >= 16)
            {
                value -= 16;
            }
            if (value >= 8)
            {
                value -= 8;
            }
            if (value >= 4)
            {
                value -= 4;
            }
            if (value == 2 || value == 3)
            {
                return FontStyle.Italic;
            }
            else
            {
                return FontStyle.Normal;
            }
        }
        FontVariant GetFontVariant()
        {
            return FontVariant.Normal;
        }
        /// <summary>
        /// Same reduction as GetFontStyle, with a remaining 1 or 3 meaning bold: 13 gives 1, so
        /// bold, while 6 gives 2, so normal.
        /// </summary>
        FontWeight GetFontWeight(int fontStyle)
        {
            int value = fontStyle;
            if (value >= 16)
            {
                value -= 16;
            }
            if (value >= 8)
            {
                value -= 8;
            }
            if (value >= 4)
            {
                value -= 4;
            }
            if (value == 1 || value == 3)
            {
                return FontWeight.Bold;
            }
            else
            {
                return FontWeight.Normal;
            }
        }
        /// <summary>
        /// alc 0 aligns by cell type: types 0 and 1 go left, and others, such as numbers and dates,
        /// go right. alc 4 is left, 5 and 6 are centre, 7 is justify, and unknown values are left.
        /// </summary>
        TextAlign GetTextAlign(int textAlign, int type)
        {
            switch (textAlign)
            {
                case 0:
                    if (type <= 1)
                    {
                        return TextAlign.Left;
                    }
                    else
                    {
                        return TextAlign.Right;
                    }
                case 1:
                    return TextAlign.Left;
                case 2:
                    return TextAlign.Center;
                case 3:
                    return TextAlign.Right;
                case 4:
                    return TextAlign.Left;
                case 5:
                    return TextAlign.Center;
                case 6:
                    return TextAlign.Center;
                case 7:
                    return TextAlign.Justify;
            }
            return TextAlign.Left;

        }
        /// <summary>
        /// Distributed and justify vertical alignments map to middle, as does any unknown value.
        /// </summary>
        VerticalAlign GetVerticalAlign(int verticalAlign)
        {
            switch (verticalAlign)
            {
                case (int)AlignmentStyle.Top:
                    return VerticalAlign.Top;
                case (int)AlignmentStyle.Bottom:
                    return VerticalAlign.Bottom;
                case (int)AlignmentStyle.Middle:
                    return VerticalAlign.Middle;
                case (int)AlignmentStyle.DisPersed:
                    return VerticalAlign.Middle;
                case (int)AlignmentStyle.Justify:
                    return VerticalAlign.Middle;
                default:
                    return VerticalAlign.Middle;
            }

        }

        /// <summary>
        /// Wrapped empty or string cells become MultiLineFormula. Unwrapped empty cells become
        /// Formula and strings Text; integers and doubles become Numeric, dates Date, and errors
        /// and unknown types Text.
        /// </summary>
        ValueType GetValueType(int type, short fWrap)
        {
            switch (type)
            {
                case 0:	//Empty
                    if (fWrap == 0)
                    {
                        return ValueType.Formula;
                    }
                    else
                    {
                        return ValueType.MultiLineFormula;
                    }
                case 1:	//String
                    if (fWrap == 0)
                    {
                        return ValueType.Text;
                    }
                    else
                    {
                        return ValueType.MultiLineFormula;
                    }
                case 2:	//Integer
                case 3:	//Double
                    return ValueType.Numeric;
                case 4:	//DateTime
                    return ValueType.Date;
                case 5:	//Error
                    return ValueType.Text;
                default:
                    return ValueType.Text;
            }
        }
        /// <summary>
        /// Reads the color of each ';' section through Format.GetFormatColor, but only the first
        /// section becomes the returned format. An empty fmt returns "" and leaves the color
        /// outputs as the caller set them.
        /// </summary>
        private string GetFormat(string fmt, ref int plus, ref int minus, ref int zero)
        {
            if (string.IsNullOrEmpty(fmt))
            {
                return "";
            }
            // For a non-empty fmt, plus is always set, while minus and zero are set only when the
            // format has a second or third section.
            string[] formats = fmt.Split(';');
            if (formats.Length >= 3)
            {
                zero = Format.GetFormatColor(formats[2]);
            }
            if (formats.Length >= 2)
            {
                minus = Format.GetFormatColor(formats[1]);
            }
            plus = Format.GetFormatColor(formats[0]);
            //書式設定
            string strFormat = formats[0];
			if (strFormat.Contains(";"))
            {
                strFormat = strFormat.Substring(0, strFormat.IndexOf(';'));
            }
            char[] oneFormat = new char[strFormat.Length];
            int oneFormatLength = 0;
            int bracketIndex = 0;
            // Cleans the first section. Bracketed parts are dropped, '_' and the character after
            // it become one space, and '*', '?', '@' and quote marks are removed while quoted text
            // stays; for Excel2007, backslashes are removed too. For example, "#,##0_)" gives
            // "#,##0 " and '0" pcs"' gives "0 pcs".
            for (int i = 0; i < strFormat.Length; i++)
            {
                char c = strFormat[i];
                if (c == '[')
                {
                    bracketIndex++;
                }
                if (c == ']')
                {
                    bracketIndex--;
                    continue;
                }
                else if (c == '_')
                {
                    oneFormat[oneFormatLength++] = ' ';
                    i++;
                    continue;
                }
                else if (c == '*')
                {
                    continue;
                }
                else if (c == '?')
                {
                    continue;
                }
                else if (c == '@')
                {
                    continue;
                }
                else if (c == '"')
                {
                    continue;
                }
                if (bracketIndex == 0)
                {
                    if (document.ExcelFileType == ExcelFileType.Excel2007 && c == '\\')
                    {
                        continue;
                    }
                    oneFormat[oneFormatLength++] = c;
                }
            }
            return new string(oneFormat, 0, oneFormatLength);
        }

        /// <summary>
        /// 1 and 2 choose the two named forms, while 0 and any other value give "yy/mm/dd".
        /// </summary>
        private string GetDateFormat(int dateFormat)
        {
            switch (dateFormat)
            {
                case 1:
                    return "yy年mm月dd日";
                case 2:
                    return "yy-mm-dd";
                default:
                    return "yy/mm/dd";
            }
        }
        #endregion
    }
}
