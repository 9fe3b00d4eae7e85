/*
 * Drives an Excel instance through late-bound COM calls, using reflection's InvokeMember on an
 * object created from the Excel.Application ProgID rather than through a typed interop library.
 * The application object and its Workbooks collection are created on first use and kept in two
 * fields. Each public operation starts from these and walks down to a book, its worksheet
 * collection, a sheet, and then cells or a range, using small private getters. Every intermediate
 * COM object a public method obtains is released in its finally block in reverse order of
 * acquisition. The two cached objects live until Dispose releases them.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ExcelEx
{
	/// <summary>
	/// Implements IDisposable so a using block releases the cached application and Workbooks
	/// references. Each private getter below returns a fresh COM wrapper, and the public method
	/// that fetched it releases it, so no wrapper outlives the call that obtained it.
	/// </summary>
	public class ExcelWrapper : IDisposable
	{
		//--------------------------------------------------
		// コンスタント定数定義
		//--------------------------------------------------
		private const int PARAM_NUM_01 = 1;
		private const int PARAM_NUM_02 = 2;
		/// <summary>
		/// Length of the argument array for Workbooks.Open; every slot after the first is
		/// Type.Missing, so Excel uses its own defaults for them.
		/// </summary>
		private const int PARAM_NUM_15 = 15;
		/// <summary>
		/// Length of the argument array for Application.Run: slot 0 holds the macro reference and
		/// slots 1 to 30 hold macro arguments, so at most 30 arguments reach a macro.
		/// </summary>
		private const int PARAM_NUM_31 = 31;

		//--------------------------------------------------
		// メンバー変数定義
		//--------------------------------------------------
		protected object xlsApplication = null;
		/// <summary>
		/// Cached Workbooks collection of xlsApplication; Dispose releases it before the
		/// application it came from.
		/// </summary>
		private object xlsBooks = null;

		//--------------------------------------------------
		// メソッド宣言
		//--------------------------------------------------
		/// <remarks>Excelアプリケーションクラスオブジェクトを取得します</remarks>
		protected object XlsApplication
		{
			get
			{
				// Starts Excel lazily on first access and reuses it afterwards. If the ProgID is
				// not registered, GetTypeFromProgID returns null and CreateInstance throws, so the
				// failure appears at the first member that touches the application. After Dispose
				// the field is null again, so a later access starts a new Excel instance.
				if (this.xlsApplication == null)
				{
					Type type = Type.GetTypeFromProgID("Excel.Application");
					this.xlsApplication = Activator.CreateInstance(type);
				}
				return this.xlsApplication;
			}
		}

		/// <remarks>Excelのバージョンを取得</remarks>
		/// <returns>バージョン</returns>
		public string Version
		{
			get
			{
				// Reads Application.Version through a late-bound property get and converts the
				// boxed result to a string.
				return this.XlsApplication.GetType().InvokeMember(
					"Version",
					BindingFlags.GetProperty,
					null,
					this.XlsApplication,
					null).ToString();
			}
		}

		/// <summary>アラートの設定</summary>
		public bool DisplayAlerts
		{
			set
			{
				// InvokeMember takes a property-set value as a one-element argument array.
				object[] parameters = new object[PARAM_NUM_01];
				parameters[0] = value;
				this.XlsApplication.GetType().InvokeMember(
					"DisplayAlerts",
					BindingFlags.SetProperty,
					null,
					this.XlsApplication,
					parameters);
			}
		}

		/// <summary>ブック表示の設定</summary>
		public bool Visible
		{
            set
            {
				object[] parameters = new object[PARAM_NUM_01];
				parameters[0] = value;
				this.XlsApplication.GetType().InvokeMember(
					"Visible",
					BindingFlags.SetProperty,
					null,
					this.XlsApplication,
					parameters);
			}
		}

		/// <summary>ブック情報を取る</summary>
		protected object Workbooks
		{
			get
			{
				// Fetched once and cached; every book lookup, Open and Close goes through this
				// same collection object.
				if (this.xlsBooks == null)
				{
					this.xlsBooks = this.XlsApplication.GetType().InvokeMember(
						"Workbooks",
						BindingFlags.GetProperty,
						null,
						this.XlsApplication,
						null);
				}
				return this.xlsBooks;
			}
		}

		/// <remarks>リソース解放用（IDisposableインターフェイスを実装) </remarks>
		public void Dispose()
		{
			// Workbooks is released before its application. Neither Close nor Quit is called here,
			// so Dispose on its own only drops the references.
			ReleaseComObject( this.xlsBooks );
			this.xlsBooks = null;

			ReleaseComObject( this.xlsApplication );
			this.xlsApplication = null;
		}

		protected virtual void ReleaseComObject(object target)
		{
			try
			{
				// Null targets are skipped so the finally blocks below can release every local,
				// even when an earlier step threw before a later local was assigned.
				if (target != null)
				{
					System.Runtime.InteropServices.Marshal.ReleaseComObject(target);
				}
			}
			finally
			{
				target = null;
			}
		}

		private object GetBook(int nIndex)
		{
			// Workbooks.Item is 1-based, so bookIndex 1 is the first book opened in this Excel
			// instance.
			object[] parameters = new object[PARAM_NUM_01];
			parameters[0] = nIndex;

			return this.Workbooks.GetType().InvokeMember(
				"Item",
				BindingFlags.GetProperty,
				null,
				this.Workbooks,
				parameters);
		}

		private object GetSheets(object book)
		{
			return book.GetType().InvokeMember(
				"Worksheets",
				BindingFlags.GetProperty,
				null,
				book,
				null);
		}

		private object GetSheet(object sheets, int nIndex)
		{
			object[] parameters = new object[PARAM_NUM_01];
			parameters[0] = nIndex;

			return sheets.GetType().InvokeMember(
				"Item",
				BindingFlags.GetProperty,
				null,
				sheets,
				parameters);
		}

		/// <summary>
		/// Same Item lookup as the index overload, but keyed by the sheet's tab name; the overload
		/// chosen decides whether Excel receives a position or a name.
		/// </summary>
		private object GetSheet(object sheets, string sheetName)
		{
			object[] parameters = new object[PARAM_NUM_01];
			parameters[0] = sheetName;

			return sheets.GetType().InvokeMember(
				"Item",
				BindingFlags.GetProperty,
				null,
				sheets,
				parameters);
		}

		private object GetRange(object sheet, string range)
		{
			object[] parameters = new object[PARAM_NUM_02];
			// The range text, such as "A1:C10", fills the first argument and Type.Missing fills
			// the second, so the whole range comes from one string.
			parameters[0] = range;
			parameters[1] = System.Type.Missing;

			return sheet.GetType().InvokeMember(
				"Range",
				BindingFlags.GetProperty,
				null,
				sheet,
				parameters);
		}

		private object GetUsedRange(object sheet)
		{
			return sheet.GetType().InvokeMember(
				"UsedRange",
				BindingFlags.GetProperty,
				null,
				sheet,
				null);
		}

		private object GetRows(object range)
		{
			return range.GetType().InvokeMember(
				"Rows",
				BindingFlags.GetProperty,
				null,
				range,
				null);
		}

		private object GetCount(object rows)
		{
			// Returns the boxed count; callers unbox it, as GetUsedRangeRowsCount does with an int
			// cast.
			return rows.GetType().InvokeMember(
				"Count",
				BindingFlags.GetProperty,
				null,
				rows,
				null);
		}

		private void Initialize(ref object[] parameters)
		{
			// Fills every slot with Type.Missing, so any argument not set afterwards is passed to
			// Excel as omitted.
			for ( int i = 0; i < parameters.Length; i++ )
			{
				parameters[i] = System.Type.Missing;
			}
		}

		private object GetCells(object sheet)
		{
			return sheet.GetType().InvokeMember(
				"Cells",
				BindingFlags.GetProperty,
				null,
				sheet,
				null);
		}

		private object GetCell(object cells, int row, int column)
		{
			object[] parameters = new object[PARAM_NUM_02];
			// Row and column are 1-based Excel coordinates, so (1, 1) is cell A1.
			parameters[0] = row;
			parameters[1] = column;

			return cells.GetType().InvokeMember(
				"Item",
				BindingFlags.GetProperty,
				null,
				cells,
				parameters);
		}

		private object GetCellText(object cell)
		{
			// Reads Text, the string Excel displays for the cell, whereas SetCellText writes
			// Value, so a number format on the cell can make the text read back differ from what
			// was written.
			return cell.GetType().InvokeMember(
				"Text",
				BindingFlags.GetProperty,
				null,
				cell,
				null);
		}

		private void SetCellText(object cell, string value)
		{
			object[] parameters = new object[PARAM_NUM_01];
			parameters[0] = value;

			cell.GetType().InvokeMember(
				"Value",
				BindingFlags.SetProperty,
				null,
				cell,
				parameters);
		}

		private string GetSheetName(object sheet)
		{
			return sheet.GetType().InvokeMember(
				"Name",
				BindingFlags.GetProperty,
				null,
				sheet,
				null).ToString();
		}

		/// <summary>ブックを開く</summary>
		/// <param name="xlsFilePath">開くブックファイルのパス</param>
		public void Open(string xlsFilePath)
		{
			// 引数の数はExcelの仕様上、決められた数になります。
			// デフォルト値で設定したい場合はparametersを初期化してください。
			object[] parameters = new object[PARAM_NUM_15]; 
			// Initialize must run before slot 0 is set, because it overwrites every slot with
			// Type.Missing.
			Initialize(ref parameters);
			parameters[0] = xlsFilePath;

			this.Workbooks.GetType().InvokeMember(
				"Open",
				BindingFlags.InvokeMethod,
				null,
				this.Workbooks,
				parameters);
		}

		/// <remarks>Excelで定義されたマクロをコールする</remarks>
		/// <param name="bookName">キック対象が格納されているブック名</param>
		/// <param name="methodName">起動したいマクロ名</param>
		public void Run(string bookName, string methodName)
		{
			object[] parameters = new object[PARAM_NUM_31];
			Initialize(ref parameters);

			// Builds a book-qualified macro reference: bookName "Report.xlsm" and methodName
			// "Main" give 'Report.xlsm'!Main, and the quotes let a book name that contains spaces
			// resolve.
			parameters[0] = "'" + bookName + "'!" + methodName;

			this.XlsApplication.GetType().InvokeMember(
				"Run",
				BindingFlags.InvokeMethod, 
				null,
				this.XlsApplication, 
				parameters);
		}

		/// <param name="param">パラメータ1</param>
		/// <remarks>Excelで定義されたマクロをコールする</remarks>
		/// <param name="bookName">キック対象が格納されているブック名</param>
		/// <param name="methodName">起動したいマクロ名</param>
		public void Run(string bookName, string methodName, string param)
		{
			object[] parameters = new object[PARAM_NUM_31];
			Initialize(ref parameters);

			parameters[0] = "'" + bookName + "'!" + methodName;
			// The single string becomes the macro's first argument; the remaining 29 argument
			// slots stay Type.Missing.
			parameters[1] = param;

			this.XlsApplication.GetType().InvokeMember(
				"Run",
				BindingFlags.InvokeMethod,
				null,
				this.XlsApplication,
				parameters);
		}

		/// <remarks>Excelで定義されたマクロをコールする</remarks>
		/// <param name="bookName">キック対象が格納されているブック名</param>
		/// <param name="methodName">起動したいマクロ名</param>
		/// <param name="aparam">パラメータ配列</param>
		public void Run(string bookName, string methodName, string[] aparam)
		{
			object[] parameters = new object[PARAM_NUM_31];
			Initialize(ref parameters);

			parameters[0] = "'" + bookName + "'!" + methodName;
			// Copies at most parameters.Length - 1 = 30 values into slots 1 onward. With 35 values
			// the last 5 are dropped without error; with 2 values, slots 3 to 30 stay
			// Type.Missing. A null array throws at aparam.Length.
			for ( int i=0; i<Math.Min(aparam.Length, parameters.Length - 1); i++)
			{
				parameters[i+1] = aparam[i];
			}

			this.XlsApplication.GetType().InvokeMember(
				"Run",
				BindingFlags.InvokeMethod,
				null,
				this.XlsApplication,
				parameters);
		}

		/// <remarks>Excelで定義されたマクロをコールする</remarks>
		/// <param name="bookName">キック対象が格納されているブック名</param>
		/// <param name="methodName">起動したいマクロ名</param>
		/// <param name="aparam">パラメータ配列</param>
		public void Run(string bookName, string methodName, object[] aparam)
		{
			object[] parameters = new object[PARAM_NUM_31];
			Initialize(ref parameters);

			parameters[0] = "'" + bookName + "'!" + methodName;
			// Same capping as the string overload, but the objects pass through unchanged, so a
			// macro can receive numbers or other COM values.
			for (int i = 0; i < Math.Min(aparam.Length, parameters.Length - 1); i++)
			{
				parameters[i + 1] = aparam[i];
			}

			this.XlsApplication.GetType().InvokeMember(
				"Run",
				BindingFlags.InvokeMethod,
				null,
				this.XlsApplication,
				parameters);
		}

		/// <remarks>ブックを閉じる</remarks>
		public void Close()
		{
			// Close is invoked on the Workbooks collection rather than on a single book, so it
			// applies to every open book in this Excel instance.
			this.Workbooks.GetType().InvokeMember(
				"Close",
				BindingFlags.InvokeMethod,
				null,
				this.Workbooks,
				null);
		}

		/// <remarks>Excelを閉じる</remarks>
		public void Quit()
		{
			// Quit ends the Excel session, but the cached references stay set until Dispose
			// releases them.
			this.XlsApplication.GetType().InvokeMember(
				"Quit",
				BindingFlags.InvokeMethod,
				null,
				this.XlsApplication,
				null);
		}


		/// <remarks>ブックを保存する</remarks>
		/// <param name="bookIndex">保存するブックのindex</param>
		public void Save(int bookIndex)
		{
			object book = null;
			try
			{
				// The book wrapper is released in the finally block even if Save throws.
				book = GetBook(bookIndex);

				book.GetType().InvokeMember(
					"Save",
					BindingFlags.InvokeMethod,
					null,
					book,
					null);
			}
			finally
			{
				ReleaseComObject(book);
			}
		}

		/// <remarks>対象セルの文字列を返す</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="sheetName">シート名</param>
		/// <param name="row">行</param>
		/// <param name="column">列</param>
		public string GetCellValue(int bookIndex, string sheetName, int row, int column)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			object cells = null;
			object cell = null;
			try
			{
				// Walks book, Worksheets, the sheet by name, Cells, and then the single cell. Each
				// object is kept in its own local so the finally block can release all of them in
				// reverse order.
				book = GetBook(bookIndex);
				sheets = GetSheets(book);
				sheet = GetSheet(sheets, sheetName);
				cells = GetCells(sheet);
				cell = GetCell(cells, row, column);
				return GetCellText(cell).ToString();
			}
			finally
			{
				ReleaseComObject(cell);
				ReleaseComObject(cells);
				ReleaseComObject(sheet);
				ReleaseComObject(sheets);
				ReleaseComObject(book);
			}
		}

		/// <remarks>対象セルに値を設定する</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="sheetName">シート名</param>
		/// <param name="row">行</param>
		/// <param name="column">列</param>
		/// <param name="value">値</param>
		public void SetCellValue(int bookIndex, string sheetName, int row, int column, string value)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			object cells = null;
			object cell = null;
			try
			{
				book = GetBook(bookIndex);
				sheets = GetSheets(book);
				sheet = GetSheet(sheets, sheetName);
				cells = GetCells(sheet);
				cell = GetCell(cells, row, column);
				
				// Assigns the string through SetCellText; the release order in the finally block
				// mirrors GetCellValue.
				SetCellText(cell, value);
			}
			finally
			{
				ReleaseComObject(cell);
				ReleaseComObject(cells);
				ReleaseComObject(sheet);
				ReleaseComObject(sheets);
				ReleaseComObject(book);
			}
		}

		/// <remarks>指定シートの最終行を取得する</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="sheetName">シート名</param>
		public int GetLastRowIndex(int bookIndex, string sheetName)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			object cells = null;
			object cell = null;
			try
			{
				book = GetBook(bookIndex);
				sheets = GetSheets(book);
				sheet = GetSheet(sheets, sheetName);
				cells = GetCells(sheet);
				// Calls SpecialCells with type code 11 and its second argument omitted; the Row of
				// the returned range, unboxed to int, is the result.
				cell = cells.GetType().InvokeMember(
					"SpecialCells",
					BindingFlags.InvokeMethod,
					null,
					cells,
					new object[] { 11, Type.Missing });

				return (int)cell.GetType().InvokeMember(
					"Row",
					BindingFlags.GetProperty,
					null,
					cell,
					null);
			}
			finally
			{
				ReleaseComObject(cell);
				ReleaseComObject(cells);
				ReleaseComObject(sheet);
				ReleaseComObject(sheets);
				ReleaseComObject(book);
			}
		}

		/// <remarks>指定シートの最終列を取得する</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="sheetName">シート名</param>
		public int GetLastColumnIndex(int bookIndex, string sheetName)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			object cells = null;
			object cell = null;
			try
			{
				book = GetBook(bookIndex);
				sheets = GetSheets(book);
				sheet = GetSheet(sheets, sheetName);
				cells = GetCells(sheet);
				// Same SpecialCells call as GetLastRowIndex, but reads Column of the returned
				// range instead of Row.
				cell = cells.GetType().InvokeMember(
					"SpecialCells",
					BindingFlags.InvokeMethod,
					null,
					cells,
					new object[] { 11, Type.Missing });

				return (int)cell.GetType().InvokeMember(
					"Column",
					BindingFlags.GetProperty,
					null,
					cell,
					null);
			}
			finally
			{
				ReleaseComObject(cell);
				ReleaseComObject(cells);
				ReleaseComObject(sheet);
				ReleaseComObject(sheets);
				ReleaseComObject(book);
			}
		}

		/// <remarks>指定シートのシート名を取得する</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="nIndex">シートインデックス</param>
		public string GetSheetName(int bookIndex, int nIndex)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			try
			{
				book = GetBook( bookIndex );
				sheets = GetSheets( book );
				sheet = GetSheet( sheets, nIndex );
				// Delegates to the private overload on the resolved sheet; the finally block still
				// releases sheet, sheets and book after the name string is returned.
				return GetSheetName( sheet );
			}
			finally
			{
				ReleaseComObject( sheet );
				ReleaseComObject( sheets );
				ReleaseComObject(book);
			}
		}

		/// <remarks>セルの幅を設定</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="nIndex">シートインデックス</param>
		/// <param name="range">範囲</param>
		/// <param name="nWidth">幅</param>
		public void SetColumnWidth(int bookIndex, int nIndex, string range, int nWidth)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			object r = null;
			try
			{
				book = GetBook(bookIndex);
				sheets = GetSheets(book);
				sheet = GetSheet(sheets, nIndex);
				r = GetRange(sheet, range);

				// Sets ColumnWidth on the whole range, so every column the range spans, for
				// example "B:D", gets the same width.
				r.GetType().InvokeMember(
				  "ColumnWidth",
				  BindingFlags.SetProperty,
				  null,
				  r,
				  new object[] { nWidth });
			}
			finally
			{
				ReleaseComObject(r);
				ReleaseComObject(sheet);
				ReleaseComObject(sheets);
				ReleaseComObject(book);
			}

		}

		/// <remarks>使用セルの行数を返す</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="nIndex">シートインデックス</param>
		public int GetUsedRangeRowsCount(int bookIndex, int nIndex)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			object range = null;
			object rows = null;
			try
			{
				book = GetBook(bookIndex);
				sheets = GetSheets(book);
				sheet = GetSheet(sheets, nIndex);

				// Counts the rows of UsedRange, which need not start at row 1: a used area of
				// B3:D10 gives 8, not 10, so the result is not the last row index.
				range = GetUsedRange(sheet);
				rows = GetRows(range);

				return (int)GetCount(rows);
			}
			finally
			{
				ReleaseComObject(rows);
				ReleaseComObject(range);
				ReleaseComObject(sheet);
				ReleaseComObject(sheets);
				ReleaseComObject(book);
			}
		}

		/// <remarks>指定したWorkbook-Worksheet-Rangeのクリップボードへのコピー</remarks>
		/// <param name="bookIndex">ブックインデックス</param>
		/// <param name="nIndex">シートインデックス</param>
		/// <param name="range">範囲</param>
		public void GetRangeCopy(int bookIndex, int nIndex, string range)
		{
			object book = null;
			object sheets = null;
			object sheet = null;
			object r = null;
			try
			{
				book = GetBook(bookIndex);
				sheets = GetSheets(book);
				sheet = GetSheet(sheets, nIndex);
				r = GetRange(sheet, range);

				// Range.Copy with no destination puts the range on the clipboard. The sheet here
				// is chosen by index, unlike the name-based cell methods.
				r.GetType().InvokeMember(
					"Copy",
					BindingFlags.InvokeMethod,
					null,
					r,
					null);
			}
			finally
			{
				ReleaseComObject(r);
				ReleaseComObject(sheet);
				ReleaseComObject(sheets);
				ReleaseComObject(book);
			}
		}
	}
}
