namespace FileBrowser
{
	/// <summary>
	/// A source that the source dialog gives: the account, its key and the storage's name.
	/// </summary>
	public sealed class Source
	{
		private string account;

		private string key;

		private string storage;

		public Source(string account, string key, string storage)
		{
			this.account = account;
			this.key = key;
			this.storage = storage;
		}

		public string GetAccount()
		{
			return account;
		}

		public string GetKey()
		{
			return key;
		}

		public string GetStorage()
		{
			return storage;
		}
	}
}
