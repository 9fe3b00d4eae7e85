// Stand-in for Excel: hands the stand-in Application to ExcelWrapper in place of Excel through COM.
using System.Collections.Generic;
using ExcelEx;

namespace Excel
{
	/// <summary>ExcelWrapper over the stand-in Application; it records what the wrapper releases</summary>
	public class ExcelStandIn : ExcelWrapper
	{
		public ExcelStandIn()
		{
			this.Application = new Application();
			this.xlsApplication = this.Application;
		}

		public Application Application { get; }

		/// <summary>Each object that the wrapper released, in order</summary>
		public List<object> Released { get; } = new List<object>();

		/// <summary>
		/// Recorded, not released; null is skipped.
		/// </summary>
		protected override void ReleaseComObject(object target)
		{
			if (target != null)
			{
				this.Released.Add(target);
			}
		}
	}
}
