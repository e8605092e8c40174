using System.Threading;

namespace FileBrowser
{
	/// <summary>
	/// The limit of parallel transfers: Take() waits for a free slot and takes it, Release() gives one
	/// back, GetLimit() reads and SetLimit(int) changes the limit.
	/// </summary>
	public sealed class TransferLimiter
	{
		private readonly object gate = new object();

		private int limit;

		private int taken;

		public TransferLimiter(int limit)
		{
			this.limit = limit;
		}

		public void Take()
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

		public void Release()
		{
			lock (gate)
			{
				taken--;
				Monitor.PulseAll(gate);
			}
		}

		public int GetLimit()
		{
			lock (gate)
			{
				return limit;
			}
		}

		public void SetLimit(int value)
		{
			lock (gate)
			{
				limit = value;
				Monitor.PulseAll(gate);
			}
		}
	}
}
