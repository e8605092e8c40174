using System.ComponentModel;
using System.Threading;

namespace FileBrowser
{
	/// <summary>
	/// A background worker that Abort() stops at once, whatever its work is doing; it then ends as
	/// cancelled.
	/// </summary>
	public sealed class AbortableWorker : BackgroundWorker
	{
		private Thread thread;

		protected override void OnDoWork(DoWorkEventArgs e)
		{
			thread = Thread.CurrentThread;
			try
			{
				base.OnDoWork(e);
			}
			catch (ThreadAbortException)
			{
				e.Cancel = true;
				Thread.ResetAbort();
			}
		}

		public void Abort()
		{
			thread?.Abort();
		}
	}
}
