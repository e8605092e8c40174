using System;
using System.Diagnostics;

namespace FileBrowser
{
	/// <summary>
	/// Records the user's actions in the trace.
	/// </summary>
	public static class cda
	{
		public static void tcb(string action)
		{
			Trace.TraceInformation(DateTime.Now.ToString("s") + " " + action);
		}
	}
}
