// Stand-in for Excel's Worksheet object, over a ClosedXML worksheet: see README.md.
using System.Runtime.CompilerServices;
using ClosedXML.Excel;

namespace Excel
{
	/// <summary>A sheet of an open workbook</summary>
	public class Worksheet
	{
		private readonly IXLWorksheet sheet;

		public Worksheet(IXLWorksheet sheet)
		{
			this.sheet = sheet;
		}

		public string Name
		{
			get
			{
				return this.sheet.Name;
			}
		}

		/// <summary>Every cell of the sheet</summary>
		public Range Cells
		{
			get
			{
				return new Range(this.sheet.Range(1, 1, XLHelper.MaxRowNumber, XLHelper.MaxColumnNumber));
			}
		}

		/// <summary>The range of the used cells, A1 on an empty sheet</summary>
		public Range UsedRange
		{
			get
			{
				return new Range(Used(this.sheet));
			}
		}

		/// <summary>The range at an address such as "A1:B2" or "A:B"; Excel's second cell is not used</summary>
		[IndexerName("Range")]
		public Range this[string address, object cell2 = null]
		{
			get
			{
				return new Range(this.sheet.Range(address));
			}
		}

		internal static IXLRange Used(IXLWorksheet sheet)
		{
			return sheet.RangeUsed() ?? sheet.Range("A1");
		}
	}
}
