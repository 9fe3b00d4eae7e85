// Stand-in for Excel's Workbooks collection, over ClosedXML workbooks: see README.md.
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Excel
{
	/// <summary>Excel's open workbooks, 1-based in opening order</summary>
	public class Workbooks
	{
		private readonly List<Workbook> books = new List<Workbook>();

		public int Count
		{
			get
			{
				return this.books.Count;
			}
		}

		/// <summary>
		/// Only a 1-based number; Excel also takes a name.
		/// </summary>
		public Workbook this[int index]
		{
			get
			{
				return this.books[index - 1];
			}
		}

		/// <summary>Reads the .xlsx file; Excel's other Open arguments are not used</summary>
		public Workbook Open(string fileName, params object[] options)
		{
			Workbook book = new Workbook(new XLWorkbook(fileName));
			this.books.Add(book);
			return book;
		}

		public void Close()
		{
			foreach (Workbook book in this.books)
			{
				book.Book.Dispose();
			}
			this.books.Clear();
		}
	}
}
