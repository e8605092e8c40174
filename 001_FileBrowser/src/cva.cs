namespace FileBrowser
{
	/// <summary>
	/// A source that the source dialog gives: the account, its key and the storage's name.
	/// </summary>
	public sealed class cva
	{
		private string account;

		private string key;

		private string storage;

		public cva(string account, string key, string storage)
		{
			this.account = account;
			this.key = key;
			this.storage = storage;
		}

		public string wfm()
		{
			return account;
		}

		public string wfn()
		{
			return key;
		}

		public string aehs()
		{
			return storage;
		}
	}
}
