// Stand-in for Excel's Range object, over a ClosedXML range: see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Excel
{
	/// <summary>A range of cells; a single cell is a range too</summary>
	public class Range
	{
		private const int XL_CELL_TYPE_LAST_CELL = 11;

		private readonly IXLRange range;

		public Range(IXLRange range)
		{
			this.range = range;
		}

		/// <summary>The cell at row and column, 1-based within the range</summary>
		public Range this[int row, int column]
		{
			get
			{
				return new Range(this.range.Cell(row, column).AsRange());
			}
		}

		/// <summary>The first cell's text as shown, numbers formatted</summary>
		public string Text
		{
			get
			{
				return this.range.FirstCell().GetFormattedString();
			}
		}

		/// <summary>
		/// Write-only here; Excel's Value can also be read.
		/// </summary>
		public object Value
		{
			set
			{
				this.range.Value = XLCellValue.FromObject(value);
			}
		}

		/// <summary>
		/// A list of ClosedXML rows, not a Range as in Excel.
		/// </summary>
		public List<IXLRangeRow> Rows
		{
			get
			{
				return this.range.Rows().ToList();
			}
		}

		public int Row
		{
			get
			{
				return this.range.RangeAddress.FirstAddress.RowNumber;
			}
		}

		public int Column
		{
			get
			{
				return this.range.RangeAddress.FirstAddress.ColumnNumber;
			}
		}

		/// <summary>Sets the width of each column of the range</summary>
		public double ColumnWidth
		{
			set
			{
				this.range.Worksheet.Columns(this.Column, this.range.RangeAddress.LastAddress.ColumnNumber).Width = value;
			}
		}

		/// <summary>Puts the texts of the range on the clipboard, tab between cells, CRLF after each row</summary>
		public void Copy()
		{
			Clipboard.Text = string.Concat(this.range.Rows().Select(
				row => string.Join("\t", row.Cells().Select(cell => cell.GetFormattedString())) + "\r\n"));
		}

		/// <summary>Only the last cell of the sheet's used range (type 11) is known</summary>
		public Range SpecialCells(int type, object value = null)
		{
			if (type != XL_CELL_TYPE_LAST_CELL)
			{
				throw new NotSupportedException("SpecialCells " + type);
			}
			return new Range(Worksheet.Used(this.range.Worksheet).LastCell().AsRange());
		}
	}
}
