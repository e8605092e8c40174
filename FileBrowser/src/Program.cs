using System;
using System.Security.Principal;
using System.Windows;

namespace FileBrowser
{
	/// <summary>
	/// The start: FileBrowser.exe [mode [account key storage [root]]]. Without a source the window
	/// asks for one; the elevated menus are shown to an administrator.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application application = new Application();
			bool elevated = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
			MainWindow window = new MainWindow(AppDomain.CurrentDomain.BaseDirectory, args.Length > 0 ? args[0] : string.Empty, elevated);
			if (args.Length > 3)
			{
				window.CurrentArchive = args[1];
				window.CurrentArchiveKey = args[2];
				window.PendingPath = args[3];
			}
			if (args.Length > 4)
			{
				window.SelectedTarget = args[4];
			}
			application.Run(window);
		}
	}
}
