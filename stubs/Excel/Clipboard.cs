// Stand-in for the system clipboard, which Excel's Range.Copy fills: see README.md.
namespace Excel
{
	/// <summary>What the last Range.Copy put on the clipboard</summary>
	public static class Clipboard
	{
		public static string Text { get; set; }
	}
}
