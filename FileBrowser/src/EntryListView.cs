using System.Windows.Controls;

namespace FileBrowser
{
	/// <summary>
	/// The list of the current folder's entries.
	/// </summary>
	public sealed class EntryListView : ListView
	{
	}
}
