// Stand-in for the folder-picker library that the file browser calls: a small class over
// WinForms' FolderBrowserDialog with the members its caller uses.
using System.Windows.Forms;

public enum xy
{
	None,
	Ok,
	Cancel
}

public sealed class anw
{
	private readonly FolderBrowserDialog dialog = new FolderBrowserDialog();

	/// <summary>Whether a new folder may be made in the dialog.</summary>
	public void mhr(bool allowNewFolder)
	{
		dialog.ShowNewFolderButton = allowNewFolder;
	}

	public xy acej()
	{
		return dialog.ShowDialog() == DialogResult.OK ? xy.Ok : xy.Cancel;
	}

	public string acep()
	{
		return dialog.SelectedPath;
	}
}
