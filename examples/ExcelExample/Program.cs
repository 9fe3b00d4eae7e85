// Example: prints a workbook's first sheet through ExcelWrapper, over the Excel stand-in, and writes a cell on request.
using System;
using Excel;

namespace ExcelExample
{
	public static class Program
	{
		/// <summary>ExcelExample &lt;book.xlsx&gt; [&lt;row&gt; &lt;column&gt; &lt;value&gt;]</summary>
		public static void Main(string[] args)
		{
			using (ExcelStandIn excel = new ExcelStandIn())
			{
				excel.DisplayAlerts = false;
				Console.WriteLine("Excel " + excel.Version);
				excel.Open(args[0]);

				string sheetName = excel.GetSheetName(1, 1);
				Console.WriteLine(sheetName + ": " + excel.GetUsedRangeRowsCount(1, 1) + " rows");
				int lastColumn = excel.GetLastColumnIndex(1, sheetName);
				for (int row = 1; row <= excel.GetLastRowIndex(1, sheetName); row++)
				{
					string[] texts = new string[lastColumn];
					for (int column = 1; column <= lastColumn; column++)
					{
						texts[column - 1] = excel.GetCellValue(1, sheetName, row, column);
					}
					Console.WriteLine(string.Join("\t", texts));
				}

				// Only row, column and value after the path write and save the cell; int.Parse
				// throws on non-numbers.
				if (args.Length == 4)
				{
					excel.SetCellValue(1, sheetName, int.Parse(args[1]), int.Parse(args[2]), args[3]);
					excel.Save(1);
				}
				excel.Close();
				excel.Quit();
			}
		}
	}
}
