using System;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Excel;
using Xunit;

namespace ExcelEx.Tests
{
	/// <summary>Each job of ExcelWrapper, through the Excel stand-in</summary>
	public class ExcelWrapperTests : IDisposable
	{
		/// <summary>
		/// The temporary folder is unique per test instance, so book files from different tests
		/// never share a path.
		/// </summary>
		private readonly string folder = Directory.CreateTempSubdirectory("ExcelEx").FullName;
		private readonly ExcelStandIn excel = new ExcelStandIn();

		public void Dispose()
		{
			this.excel.Application.Workbooks.Close();
			Directory.Delete(this.folder, true);
		}

		/// <summary>Sheet 1 (named as given) holds A1:B2, a number formatted in B2; sheet "Other" holds C3:C5</summary>
		private string MakeBook(string firstSheet = "Data")
		{
			// The file is named after the first sheet, so "First" and "Second" give two files that
			// can be open together.
			string path = Path.Combine(this.folder, firstSheet + ".xlsx");
			using (XLWorkbook book = new XLWorkbook())
			{
				IXLWorksheet data = book.AddWorksheet(firstSheet);
				data.Cell("A1").Value = "Name";
				data.Cell("B1").Value = "Price";
				data.Cell("A2").Value = "Tea";
				data.Cell("B2").Value = 1234.5;
				// This format makes B2's shown text "1,234.50" rather than "1234.5". GetCellValue
				// and GetRangeCopy both expect the formatted form.
				data.Cell("B2").Style.NumberFormat.Format = "#,##0.00";
				// The used range of "Other" is C3:C5. It starts at row 3, so it has three rows
				// even though its last row is 5.
				IXLWorksheet other = book.AddWorksheet("Other");
				other.Cell("C3").Value = "x";
				other.Cell("C4").Value = "y";
				other.Cell("C5").Value = "z";
				book.SaveAs(path);
			}
			return path;
		}

		[Fact]
		public void VersionIsTheApplicationsVersion()
		{
			Assert.Equal(this.excel.Application.Version, this.excel.Version);
		}

		[Fact]
		public void DisplayAlertsAndVisibleAreSetOnTheApplication()
		{
			this.excel.DisplayAlerts = false;
			this.excel.Visible = true;

			Assert.False(this.excel.Application.DisplayAlerts);
			Assert.True(this.excel.Application.Visible);
		}

		[Fact]
		public void OpenNumbersBooksInOpeningOrderAndFailsOnAMissingFile()
		{
			this.excel.Open(this.MakeBook("First"));
			this.excel.Open(this.MakeBook("Second"));

			Assert.Equal("First", this.excel.GetSheetName(1, 1));
			Assert.Equal("Second", this.excel.GetSheetName(2, 1));
			Assert.ThrowsAny<Exception>(() => this.excel.Open(Path.Combine(this.folder, "missing.xlsx")));
		}

		[Fact]
		public void GetSheetNameIsOneBased()
		{
			this.excel.Open(this.MakeBook());

			Assert.Equal("Other", this.excel.GetSheetName(1, 2));
		}

		[Fact]
		public void GetCellValueReturnsTheFormattedText()
		{
			this.excel.Open(this.MakeBook());

			Assert.Equal("1,234.50", this.excel.GetCellValue(1, "Data", 2, 2));
		}

		[Fact]
		public void SetCellValueWritesTheCell()
		{
			this.excel.Open(this.MakeBook());

			this.excel.SetCellValue(1, "Data", 3, 1, "Coffee");

			Assert.Equal("Coffee", this.excel.GetCellValue(1, "Data", 3, 1));
		}

		[Fact]
		public void SaveWritesTheBookToItsFile()
		{
			string path = this.MakeBook();
			this.excel.Open(path);
			this.excel.SetCellValue(1, "Data", 3, 1, "Coffee");

			this.excel.Save(1);

			using (XLWorkbook saved = new XLWorkbook(path))
			{
				Assert.Equal("Coffee", saved.Worksheet("Data").Cell("A3").GetString());
			}
		}

		[Fact]
		public void LastRowAndColumnFollowTheUsedRange()
		{
			this.excel.Open(this.MakeBook());
			// The used range of "Data" is A1:B2, so both results are 2. Writing to row 5, column 4
			// (D5) grows it to A1:D5.
			Assert.Equal(2, this.excel.GetLastRowIndex(1, "Data"));
			Assert.Equal(2, this.excel.GetLastColumnIndex(1, "Data"));

			this.excel.SetCellValue(1, "Data", 5, 4, "z");

			Assert.Equal(5, this.excel.GetLastRowIndex(1, "Data"));
			Assert.Equal(4, this.excel.GetLastColumnIndex(1, "Data"));
		}

		[Fact]
		public void UsedRangeRowsCountCountsOnlyTheUsedRows()
		{
			this.excel.Open(this.MakeBook());

			Assert.Equal(3, this.excel.GetUsedRangeRowsCount(1, 2));
		}

		[Fact]
		public void SetColumnWidthSetsTheColumnsOfTheRange()
		{
			string path = this.MakeBook();
			this.excel.Open(path);

			this.excel.SetColumnWidth(1, 1, "A:B", 20);
			this.excel.Save(1);

			using (XLWorkbook saved = new XLWorkbook(path))
			{
				IXLWorksheet sheet = saved.Worksheet(1);
				Assert.Equal(20, sheet.Column(1).Width);
				Assert.Equal(20, sheet.Column(2).Width);
				// Column C is outside "A:B", so it keeps its own width.
				Assert.NotEqual(20, sheet.Column(3).Width);
			}
		}

		[Fact]
		public void GetRangeCopyPutsTheTextsOnTheClipboard()
		{
			this.excel.Open(this.MakeBook());

			this.excel.GetRangeCopy(1, 1, "A1:B2");

			// Cells are joined by a tab and each row ends with CRLF, so the 2x2 range gives two
			// lines.
			Assert.Equal("Name\tPrice\r\nTea\t1,234.50\r\n", Clipboard.Text);
		}

		[Fact]
		public void RunCallsTheBooksMacroWithItsArguments()
		{
			this.excel.Run("Book.xlsm", "Main", "x");
			// The book name is quoted and joined to the macro name with "!". The later calls show
			// that a string array and an object array are spread into separate arguments.
			Assert.Equal("'Book.xlsm'!Main", this.excel.Application.Macro);
			Assert.Equal(new object[] { "x" }, this.excel.Application.MacroArguments);

			this.excel.Run("Book.xlsm", "Main", new string[] { "a", "b" });
			Assert.Equal(new object[] { "a", "b" }, this.excel.Application.MacroArguments);

			this.excel.Run("Book.xlsm", "Main", new object[] { 1, "b" });
			Assert.Equal(new object[] { 1, "b" }, this.excel.Application.MacroArguments);
		}

		[Fact]
		public void RunPassesAtMostThirtyArguments()
		{
			// Of 35 arguments, only the first 30 reach the Application.
			string[] arguments = Enumerable.Range(1, 35).Select(i => i.ToString()).ToArray();

			this.excel.Run("Book.xlsm", "Main", arguments);

			Assert.Equal(arguments.Take(30), this.excel.Application.MacroArguments);
		}

		[Fact]
		public void CloseClosesTheBooksAndALaterOpenWorks()
		{
			string path = this.MakeBook();
			this.excel.Open(path);

			this.excel.Close();
			Assert.Equal(0, this.excel.Application.Workbooks.Count);

			// After Close, numbering restarts, so the reopened book is index 1 again.
			this.excel.Open(path);
			Assert.Equal("Data", this.excel.GetSheetName(1, 1));
		}

		[Fact]
		public void QuitClosesTheBooks()
		{
			this.excel.Open(this.MakeBook());

			this.excel.Quit();

			Assert.Equal(0, this.excel.Application.Workbooks.Count);
		}

		[Fact]
		public void JobsAndDisposeReleaseWhatTheyTook()
		{
			this.excel.Open(this.MakeBook());
			Workbook book = this.excel.Application.Workbooks[1];

			this.excel.GetSheetName(1, 1);
			// A single GetSheetName releases three objects, and the workbook is among them.
			Assert.Equal(3, this.excel.Released.Count);
			Assert.Contains(book, this.excel.Released);

			this.excel.Dispose();
			// Disposing the wrapper also releases the Workbooks collection and the Application.
			Assert.Contains(this.excel.Application.Workbooks, this.excel.Released);
			Assert.Contains(this.excel.Application, this.excel.Released);
		}

		[Fact]
		public void AnUnknownSheetNameFailsAndReleasesWhatWasTaken()
		{
			this.excel.Open(this.MakeBook());

			Assert.ThrowsAny<Exception>(() => this.excel.GetCellValue(1, "Nowhere", 1, 1));

			// Even when the sheet lookup throws, the two objects taken so far are released, the
			// workbook among them.
			Assert.Equal(2, this.excel.Released.Count);
			Assert.Contains(this.excel.Application.Workbooks[1], this.excel.Released);
		}
	}
}
