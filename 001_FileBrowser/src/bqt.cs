using System.Threading;

namespace FileBrowser
{
	/// <summary>
	/// The limit of parallel transfers: adnf() waits for a free slot and takes it, qwl() gives one
	/// back, qwk() reads and qwk(int) changes the limit.
	/// </summary>
	public sealed class bqt
	{
		private readonly object gate = new object();

		private int limit;

		private int taken;

		public bqt(int limit)
		{
			this.limit = limit;
		}

		public void adnf()
		{
			lock (gate)
			{
				while (taken >= limit)
				{
					Monitor.Wait(gate);
				}
				taken++;
			}
		}

		public void qwl()
		{
			lock (gate)
			{
				taken--;
				Monitor.PulseAll(gate);
			}
		}

		public int qwk()
		{
			lock (gate)
			{
				return limit;
			}
		}

		public void qwk(int value)
		{
			lock (gate)
			{
				limit = value;
				Monitor.PulseAll(gate);
			}
		}
	}
}
