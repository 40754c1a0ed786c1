// Stand-in for the UniPasteBoard plugin (the device clipboard): the clipboard is a string kept in memory.
namespace Core.Utilities.UniPasteBoard
{
	public static class UniPasteBoard
	{
		private static string _clipBoard = string.Empty;

		public static void SetClipBoardString(string text)
		{
			_clipBoard = text ?? string.Empty;
		}

		public static string GetClipBoardString()
		{
			return _clipBoard;
		}
	}
}
