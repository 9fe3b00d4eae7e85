// Stand-in for Excel's Application object, for machines without Excel and COM: see README.md.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace Excel
{
	/// <summary>Excel's Application: keeps what is set and records macro calls; no VBA runs</summary>
	public class Application
	{
		/// <summary>The version of ClosedXML, which does the stand-in's work</summary>
		public string Version
		{
			get
			{
				return typeof(XLWorkbook).Assembly.GetName().Version.ToString();
			}
		}

		public bool DisplayAlerts { get; set; } = true;

		public bool Visible { get; set; }

		public Workbooks Workbooks { get; } = new Workbooks();

		/// <summary>The macro reference that Run got last</summary>
		public string Macro { get; private set; }

		/// <summary>The arguments that Run got last, Type.Missing left out</summary>
		public object[] MacroArguments { get; private set; }

		/// <summary>
		/// Returns nothing, unlike Excel's Run, which returns the macro's result.
		/// </summary>
		public void Run(string macro, params object[] arguments)
		{
			this.Macro = macro;
			this.MacroArguments = arguments.Where(argument => argument != Type.Missing).ToArray();
		}

		/// <summary>Closes the open workbooks, as Excel does when it ends</summary>
		public void Quit()
		{
			this.Workbooks.Close();
		}
	}
}
