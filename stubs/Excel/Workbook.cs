// Stand-in for Excel's Workbook and Sheets objects, over ClosedXML: see README.md.
using ClosedXML.Excel;

namespace Excel
{
	/// <summary>An open workbook</summary>
	public class Workbook
	{
		public Workbook(XLWorkbook book)
		{
			this.Book = book;
		}

		internal XLWorkbook Book { get; }

		public Sheets Worksheets
		{
			get
			{
				return new Sheets(this.Book);
			}
		}

		/// <summary>Writes the workbook back to its file</summary>
		public void Save()
		{
			this.Book.Save();
		}
	}

	/// <summary>A workbook's sheets, by 1-based index or by name</summary>
	public class Sheets
	{
		private readonly XLWorkbook book;

		public Sheets(XLWorkbook book)
		{
			this.book = book;
		}

		public Worksheet this[int index]
		{
			get
			{
				return new Worksheet(this.book.Worksheet(index));
			}
		}

		public Worksheet this[string name]
		{
			get
			{
				return new Worksheet(this.book.Worksheet(name));
			}
		}
	}
}
