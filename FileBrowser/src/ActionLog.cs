using System;
using System.Diagnostics;

namespace FileBrowser
{
	/// <summary>
	/// Records the user's actions in the trace.
	/// </summary>
	public static class ActionLog
	{
		public static void Record(string action)
		{
			Trace.TraceInformation(DateTime.Now.ToString("s") + " " + action);
		}
	}
}
